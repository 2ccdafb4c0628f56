/*
 * A persistent ScriptableObject that maps logical InputButtons to raw Unity input: the
 * IMappedInput members forward straight to UnityEngine.Input, and each button's Data queries input
 * back through this object. Event-style listening for buttons, move direction, keys, characters
 * and mouse layers goes through one InputEventPusher system object. That pusher is created lazily
 * or by StartInput and set up with this object, the saver, the repeat timings and the dead zone.
 * Each registration returns a handle whose Stop removes the listener by tag. Button mappings
 * persist under a "buttonMap" local saver, with one sub-saver per button name.
 */
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class MappedInput : ScriptableObject, IMappedInput
{
    public delegate void ButtonEventFunc(InputButton button);
    public delegate void KeyEventFunc(KeyCode key);
    public delegate void CharEventFunc(char c);
    public delegate void MoveDirEventFunc(Vector2 newDir, bool repeat);

    [SerializeField]
    private InputButton[] _allButtons;

    [SerializeField]
    private string[] _remapAxes;

    /// <summary>
    /// Digital direction buttons and analog axes read by GetMoveDir; on each axis the buttons take
    /// precedence while either is held.
    /// </summary>
    [SerializeField]
    private InputButton _upBtn, _rightBtn, _downBtn, _leftBtn,_vertAxis,_horzAxis;

    /// <summary>
    /// Only passed to the event pusher; GetMoveDir does not apply it.
    /// </summary>
    [SerializeField]
    private float _moveDirDeadZone = 0.2f;

    /// <summary>
    /// Seconds before the first key repeat and between later repeats, handed to the event pusher.
    /// </summary>
    [SerializeField]
    private float _keyRepeatStartTime = 0.5f, _keyRepeatTime=0.1f;

    [SerializeField]
    private SaverOwner _saver;

    private InputEventPusher savedEventPusher;
    /// <summary>
    /// Set by the first joystick-button press after StartInput, so the overlay is told to prefer
    /// the joypad only once per StartInput.
    /// </summary>
    private bool pressedJoypad;




    #region IMappedInput implementation
    bool IMappedInput.GetKey(KeyCode key)
    {
        return Input.GetKey(key);
    }

    bool IMappedInput.GetButton(string button)
    {
        return Input.GetButton(button);
    }
    bool IMappedInput.GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }

    bool IMappedInput.GetButtonDown(string button)
    {
        return Input.GetButtonDown(button);
    }

    bool IMappedInput.GetKeyUp(KeyCode key)
    {
        return Input.GetKeyUp(key);
    }

    bool IMappedInput.GetButtonUp(string button)
    {
        return Input.GetButtonUp(button);
    }

    /// <summary>
    /// Raw axis values, without Unity's input smoothing.
    /// </summary>
    float IMappedInput.GetAxisValue(string axis)
    {
        return Input.GetAxisRaw(axis);
    }
    #endregion

    private void SetupEventPusher()
    {
        // The pusher gets this object so it can query buttons through IsDown and related members.
        savedEventPusher = SystemRoot.FindOrMakeSystemObject<InputEventPusher>("InputEventPusher", false);
        savedEventPusher.Setup(_saver,this,_keyRepeatStartTime,_keyRepeatTime,_moveDirDeadZone);
    }

    /// <summary>
    /// Creates and sets up the pusher on first access; every Register method and MouseListener
    /// constructor goes through here.
    /// </summary>
    private InputEventPusher EventPusher
    {
        get
        {
            if (savedEventPusher == null)
            {
                SetupEventPusher();
            }

            return savedEventPusher;
        }
    }

    private void SignalJoyPress()
    {
        pressedJoypad = true;

        var joyOverlay = PlatformInfo.Current.DefaultInputOverlayData;
        if (joyOverlay != null)
        {
            joyOverlay.PreferJoypad(true);
        }
    }

    public string[] GetRemappableAxes()
    {
        return _remapAxes;
    }

    public InputButton[] GetAllButtons()
    {
        return _allButtons;
    }

    public bool IsPressed(InputButton button)
    {
        return button.Data.IsPressed(this);
    }

    public bool IsDown(InputButton button)
    {
        KeyCode curr = KeyCode.None;
        // The button data reports the key that triggered it in curr, which is used to detect
        // joypad use.
        if (button.Data.IsDown(this, ref curr))
        {
            // KeyCode.JoystickButton0 through JoystickButton19 are the generic joystick buttons;
            // any of them counts as a joypad press.
            if (!pressedJoypad && curr >= KeyCode.JoystickButton0 && curr <= KeyCode.JoystickButton19)
            {
                SignalJoyPress();
            }

            return true;
        }
        
        return false;
    }

    public bool IsUp(InputButton button)
    {
        return button.Data.IsUp(this);
    }

    public float PressedValue(InputButton button)
    {
        return button.Data.PressedValue(this);
    }

    public float GetAxisValue(InputButton button)
    {
        return button.Data.AxisValue(this);
    }


    /// <summary>
    /// Mouse-button queries report false while this listener's input layer is inactive, so a
    /// higher-priority layer can block them. MousePos is not gated.
    /// </summary>
    public class MouseListener
    {
        private InputEventPusher.IInputLayer layer;
        private InputEventPusher.InputTag tag;
        private MappedInput owner;
        public MouseListener(MappedInput owner,int prio)
        {
            this.owner = owner;
            // Constructing a listener forces the event pusher to exist.
            layer = owner.EventPusher.GetInputLayer(prio);
            tag = layer.MakeGeneralTag();
        }

        public bool ButtonDown(int btn)
        {
            if (IsActive)
            {
                return Input.GetMouseButtonDown(btn);
            }
            return false;
        }

        public bool ButtonUp(int btn)
        {
            if (IsActive)
            {
                return Input.GetMouseButtonUp(btn);
            }
            return false;
        }

        public bool ButtonPressed(int btn)
        {
            if (IsActive)
            {
                return Input.GetMouseButton(btn);
            }
            return false;
        }

        public Vector3 MousePos
        {
            get { return Input.mousePosition; }
        }

        public bool IsActive
        {
            get
            {
                return layer.IsActive;
            }
        }

        /// <summary>
        /// Reads savedEventPusher directly, so stopping never creates a pusher. A second Stop finds
        /// owner cleared and does nothing.
        /// </summary>
        public void Stop()
        {
            var currOwn = owner;
            owner = null;

            var currTag = tag;
            tag = null;
            layer = null;

            if (currOwn != null && currOwn.savedEventPusher != null)
            {
                currOwn.savedEventPusher.RemoveListener(currTag);
            }
        }
    }
    private MouseListener savedMouseLayer;


    /// <summary>
    /// Each call makes a new layer and tag, which stay registered until the caller calls Stop.
    /// </summary>
    public MouseListener GetMouseListener(int prio=-1)
    {
        return new MouseListener(this,prio);
    }

    /// <summary>
    /// Made lazily at the default priority -1 and kept for the object's lifetime; IsTouched reads
    /// through it.
    /// </summary>
    private MouseListener BaseMouseLayer
    {
        get
        {
            if (savedMouseLayer == null)
            {
                savedMouseLayer = GetMouseListener();
            }

            return savedMouseLayer;
        }
    }

    public bool IsTouched(int btn)
    {
        return BaseMouseLayer.ButtonPressed(btn);
    }

    /// <summary>
    /// Not gated by any layer, unlike IsTouched.
    /// </summary>
    public Vector2 GetTouchPos()
    {
        return Input.mousePosition;
    }

    /// <summary>
    /// Works per axis. Example: up held with PressedValue 1 and down released give y = 1 - 0 = 1.
    /// With neither up nor down held, y is the raw _vertAxis value. The x axis works the same with
    /// right and left.
    /// </summary>
    public Vector2 GetMoveDir()
    {
        Vector2 result = Vector2.zero;
        if (IsPressed(_downBtn) || IsPressed(_upBtn))
        {
            result.y = PressedValue(_upBtn) - PressedValue(_downBtn);
        }
        else
        {
            result.y = GetAxisValue(_vertAxis);
        }

        if (IsPressed(_leftBtn) || IsPressed(_rightBtn))
        {
            result.x = PressedValue(_rightBtn) - PressedValue(_leftBtn);
        }
        else
        {
            result.x = GetAxisValue(_horzAxis);
        }

        return result;
    }

    /// <summary>
    /// Null entries in _allButtons are skipped here and in every other loop over the array.
    /// </summary>
    private void ResetMappings()
    {
        for (int i = _allButtons.Length - 1; i >= 0; --i)
        {
            var btn = _allButtons[i];
            if (btn != null)
            {
                btn.ResetData();
            }
        }
    }

    private InputButton ButtonForName(string name)
    {
        for (int i = _allButtons.Length - 1; i >= 0; --i)
        {
            var btn = _allButtons[i];
            if (btn != null && btn.name == name)
            {
                return btn;
            }
        }
        return null;
    }

    /// <summary>
    /// Buttons that don't want saving have their stored entry cleared, so an older mapping is not
    /// restored on the next load.
    /// </summary>
    public void SaveMapping(IDataSaver global)
    {
        var saver = global.GetLocalSaver("buttonMap");

        for (int i = _allButtons.Length - 1; i >= 0; --i)
        {
            var btn = _allButtons[i];
            if (btn != null)
            {
                if (btn.WantsSave)
                {
                    var btnSaver = saver.GetLocalSaver(btn.name);
                    btn.SaveData(btnSaver);
                }
                else
                {
                    saver.ClearLocalSaver(btn.name);
                }
            }
        }
    }

    public void LoadMapping(IDataSaver global)
    {
        // All buttons are reset first, so one without a saved entry ends in its ResetData state
        // rather than keeping a mapping from an earlier load.
        ResetMappings();

        var saver = global.GetLocalSaver("buttonMap");

        for (int i = _allButtons.Length - 1; i >= 0; --i)
        {
            var btn = _allButtons[i];
            if (btn != null)
            {
                if (saver.HasLocalSaver(btn.name))
                {
                    btn.LoadData(saver.GetLocalSaver(btn.name));
                }
            }
        }
    }

    /// <summary>
    /// Handle for any listener registered through the pusher. Stop clears input and tag first, so
    /// calling it again does nothing.
    /// </summary>
    public class ButtonEventListener
    {
        private MappedInput input;
        private InputEventPusher.InputTag tag;

        public ButtonEventListener(MappedInput input,InputEventPusher.InputTag tag)
        {
            this.input = input;
            this.tag = tag;
        }

        public void Stop()
        {
            var currInput = input;
            input = null;

            var currTag = tag;
            tag = null;
            
            if (currInput != null && currTag != null)
            {
                currInput.UnregisterButtonEvent(currTag);
            }
        }
    }

    /// <summary>
    /// prio is passed to the pusher unchanged; -1 is the default used by every registration here.
    /// </summary>
    public ButtonEventListener RegisterButtonDown(InputButton button, ButtonEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddDownListener(button, func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterButtonDown(IEnumerable<InputButton> buttons, ButtonEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddMultiDownListener(buttons, func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterButtonUp(InputButton button, ButtonEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddUpListener(button, func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterButtonUp(IEnumerable<InputButton> buttons, ButtonEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddMultiUpListener(buttons, func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterMoveDir(MoveDirEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddMoveDirListener(func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterKeyDown(KeyEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddKeyDownListener(func, prio);
        return new ButtonEventListener(this, tag);
    }
    public ButtonEventListener RegisterCharEvent(CharEventFunc func, int prio = -1)
    {
        var tag = EventPusher.AddCharEventListener(func, prio);
        return new ButtonEventListener(this, tag);
    }

    /// <summary>
    /// Does nothing when no pusher exists, so unregistering never creates one.
    /// </summary>
    private void UnregisterButtonEvent(InputEventPusher.InputTag tag)
    {
        if (savedEventPusher != null)
        {
            savedEventPusher.RemoveListener(tag);
        }
    }

    /// <summary>
    /// Clears the joypad flag and makes sure the pusher exists. If a saver is given, it becomes
    /// _saver and the mappings are reloaded from its global storage.
    /// </summary>
    public void StartInput(SaverOwner saver)
    {
        pressedJoypad = false;

        if(savedEventPusher == null)
        {
            SetupEventPusher();
        }

        if (saver != null)
        {
            _saver = saver;
            LoadMapping(_saver.GlobalStorage);
        }
    }

}
