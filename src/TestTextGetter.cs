/*
 * Answers text input requests without user input. Each registered listener gets a countdown that,
 * after five seconds of frame time, sends it the default text as a successful result. Countdowns
 * are tagged with their listener so that unregistering can find and stop them. Each countdown adds
 * itself to ObjectUpdater when created and removes itself on Stop.
 */
using System.Collections.Generic;
using UnityEngine;


public class TestTextGetter : TextInput.ITextGetter {
	private List<TextInput.RealListener> listeners = new List<TextInput.RealListener>();
	private List<Countdown> countdowns = new List<Countdown>();

	void TextInput.ITextGetter.RegisterListener(TextInput.RealListener listener, string id, string defaultText) {
		listeners.Add(listener);
		countdowns.Add(new Countdown(5.0f, 
			delegate() {
				FireListener(listener, defaultText);
			},
			listener
		));
		Debug.Log("Listening for textinput " + id);
	}

	void TextInput.ITextGetter.UnregisterListener(TextInput.RealListener listener) {
		Debug.Log("A textinput listener was unregistered");
		listeners.Remove(listener);
		for (int i = countdowns.Count - 1; i >= 0; --i) {
			Countdown countdown = countdowns[i];
			// Compares references through the object cast, so every countdown for a listener that
			// was registered twice is stopped.
			if (countdown.Tag == (object)listener) {
				countdowns.RemoveAt(i);
				countdown.Stop();
			}
		}
	}

	public static TextInput.ITextGetter Create() {
		return new TestTextGetter();
	}

	private void FireListener(TextInput.RealListener listener, string value) {
		Debug.Log("Firing a textinput listener with " + value);
		listener.SendResult(true, value);
	}

	private class Countdown : IBaseUpdateable, IUpdatable {
		private float timer;
		private OnDoneFunc func;
		public delegate void OnDoneFunc();
		private object tag;
		private ObjectUpdater updater;

		public Countdown(float time, OnDoneFunc ondone, object tag) {
			this.timer = time;
			this.func = ondone;
			this.tag = tag;
			updater = ObjectUpdater.Instance;
			updater.AddUpdatable(this);
		}

		void IUpdatable.UpdateObject() {
			timer -= Time.deltaTime;
			if (timer <= 0.0f) {
				// The callback is copied before Stop clears it, and Stop runs first so the
				// countdown is off the updater before the listener reacts.
				var funcCopy = func;
				Stop();
				if (funcCopy != null) {
					funcCopy();
				}
			}
		}

		UpdatableLayer IBaseUpdateable.Layer { get { return null; } }

		public void Stop() {
			func = null;
			tag = null;
			if (updater != null) {
				updater.RemoveUpdatable(this);
			}
			updater = null;
		}

		public object Tag {
			get {
				return tag;
			}
		}
	}
}
