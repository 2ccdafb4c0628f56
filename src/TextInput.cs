/*
 * Requests a text string asynchronously from a platform-specific ITextGetter, created by name
 * through the platform's input text class. Instance returns a TextInput system object wired to
 * that getter, or an inactive DummyInput when no getter is created. GetText registers a
 * RealListener with the getter, which later calls SendResult. Either SendResult or Stop clears the
 * callback and unregisters the listener, so the callback runs at most once.
 */
using UnityEngine;

public class TextInput : MonoBehaviour, ITextInput
{
    public delegate void OnGotStringFunc(bool success, string value);

    /// <summary>
    /// Active until its callback is cleared by Stop or SendResult.
    /// </summary>
    public class Listener
    {
        protected OnGotStringFunc func;

        protected Listener(OnGotStringFunc func)
        {
            this.func = func;
        }

        public bool IsActive
        {
            get
            {
                return func != null;
            }
        }

        protected virtual void DoStop()
        {

        }

        /// <summary>
        /// func is cleared first, so a repeated Stop, or a Stop after SendResult, skips DoStop.
        /// </summary>
        public void Stop()
        {
            var curr = func;
            func = null;
            
            if (curr != null)
            {
                DoStop();
            }
        }
    }

    public class RealListener : Listener
    {
        public RealListener(OnGotStringFunc func, ITextGetter owner)
            : base(func)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The listener unregisters before invoking the callback, so the callback runs already
        /// detached. Any later call finds func and owner cleared and does nothing.
        /// </summary>
        public void SendResult(bool success, string value)
        {
            var currFunc = func;
            func = null;

            var currOwn = owner;
            owner = null;
            
            if (currOwn != null)
            {
                currOwn.UnregisterListener(this);
            }

            if (currFunc != null)
            {
                currFunc(success, value);
            }
        }

        protected override void DoStop()
        {
            var currOwn = owner;
            owner = null;
            
            if (currOwn != null)
            {
                currOwn.UnregisterListener(this);
            }
        }

        private ITextGetter owner;
    }



    public interface ITextGetter
    {
        void RegisterListener(RealListener listener,string id,string defaultText);
        void UnregisterListener(RealListener listener);
    }

    private class DummyGetter : ITextGetter
    {
        public DummyGetter()
        {
        }

        void ITextGetter.RegisterListener(RealListener listener, string id, string defaultText)
        {
            
        }

        void ITextGetter.UnregisterListener(RealListener listener)
        {
        }
    }

    private class DummyInput : ITextInput
    {
        public DummyInput()
        {
        }

        /// <summary>
        /// Returns null rather than a listener, so callers must handle a null result; onDone is
        /// never called.
        /// </summary>
        Listener ITextInput.GetText(string id, string defaultText, OnGotStringFunc onDone)
        {
            return null;
        }

        bool ITextInput.IsActive
        {
            get { return false;  }
        }
    }

    /// <summary>
    /// Set once by Init from Instance; GetText relies on it being non-null.
    /// </summary>
    private ITextGetter impl;


    Listener ITextInput.GetText(string id, string defaultText, OnGotStringFunc onDone)
    {
        // needs to be a real listener to be able to send the result asynchronously
        var listener = new RealListener(onDone, impl);
        impl.RegisterListener(listener, id, defaultText);

        return listener;
    }

    bool ITextInput.IsActive
    {
        get { return true;  }
    }

    private void Init(ITextGetter impl)
    {
        this.impl = impl;
    }

    static private ITextGetter GetCurrentSink()
    {
        // Asks Utility.CallCreateMethod for a getter using the platform's InputTextClassName and
        // "Create". A null result makes Instance fall back to DummyInput.
        return Utility.CallCreateMethod<ITextGetter>(PlatformInfo.Current.InputTextClassName,"Create", null);
    }

    static private ITextInput instance;

    /// <summary>
    /// The implementation is chosen once and cached for all later calls.
    /// </summary>
    static public ITextInput Instance
    {
        get
        {
            if (instance == null)
            {
                var sink = GetCurrentSink();
                if (sink != null)
                {
                    var oi = SystemRoot.FindOrMakeSystemObject<TextInput>("TextInput", false);
                    oi.Init(sink);
                    instance = oi;
                }
                else
                {
                    instance = new DummyInput();
                }
            }

            return instance;
        }
    }
}
