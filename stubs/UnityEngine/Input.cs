// Part of the engine stand-in: keyboard, mouse and axis state that the host sets between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> axesHeldLastFrame = new HashSet<string>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly HashSet<string> buttonsUp = new HashSet<string>();
        static string typed = "", typedPending = "";

        public static Vector3 mousePosition { get; set; }

        public static string inputString { get { return typed; } }

        /// <summary>Stand-in only: the host holds or releases a key; the change shows in the next frame.</summary>
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld) { held.Add(key); pressedSinceFrame.Add(key); }
            else held.Remove(key);
        }

        /// <summary>Stand-in only: the host sets an axis value (for GetAxis/GetAxisRaw).</summary>
        public static void SetAxis(string axis, float value) { axes[axis] = value; }

        /// <summary>Stand-in only: the host types text, read through inputString in the next frame.</summary>
        public static void Type(string text) { typedPending += text; }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyCode k in held) if (!heldLastFrame.Contains(k)) down.Add(k);
            foreach (KeyCode k in pressedSinceFrame) if (!heldLastFrame.Contains(k)) down.Add(k);
            foreach (KeyCode k in heldLastFrame) if (!held.Contains(k)) up.Add(k);
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            // An axis counts as a held button while it is not zero.
            buttonsDown.Clear();
            buttonsUp.Clear();
            foreach (KeyValuePair<string, float> a in axes) if (a.Value != 0f && !axesHeldLastFrame.Contains(a.Key)) buttonsDown.Add(a.Key);
            foreach (string a in axesHeldLastFrame) if (GetAxisRaw(a) == 0f) buttonsUp.Add(a);
            axesHeldLastFrame.Clear();
            foreach (KeyValuePair<string, float> a in axes) if (a.Value != 0f) axesHeldLastFrame.Add(a.Key);
            pressedSinceFrame.Clear();
            typed = typedPending;
            typedPending = "";
        }

        internal static void Reset()
        {
            held.Clear(); heldLastFrame.Clear(); down.Clear(); up.Clear(); pressedSinceFrame.Clear(); axes.Clear();
            axesHeldLastFrame.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
            typed = typedPending = "";
            mousePosition = Vector3.zero;
        }

        internal static IEnumerable<KeyCode> KeysDown() { return new List<KeyCode>(down); }

        public static bool GetKey(KeyCode key) { return heldLastFrame.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>
        /// Unity's GetAxisRaw and GetButton throw an ArgumentException for an axis that is not set
        /// up in the input settings. Here any name that SetAxis has not set just reads as 0, so
        /// GetButton returns false.
        /// </summary>
        public static float GetAxisRaw(string axis) { return axes.TryGetValue(axis, out float v) ? v : 0f; }

        public static bool GetButton(string button) { return GetAxisRaw(button) != 0f; }

        public static bool GetButtonDown(string button) { return buttonsDown.Contains(button); }

        public static bool GetButtonUp(string button) { return buttonsUp.Contains(button); }
    }
}
