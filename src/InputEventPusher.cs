/*
 * Routes input from a MappedInput and from Unity's input to callbacks registered in priority
 * layers, and each frame only the top layer receives events. The top layer is the first entry of
 * inputLayers, or the priority-0 base layer when that list is empty. Each registration returns an
 * opaque tag, and RemoveListener uses it to find the layer and list, invalidate the listener and
 * drop a layer that becomes empty. Update polls each frame in this order: captured key downs,
 * typed characters, button down and up through the gatherers, then move direction with dead zone
 * and repeat timing. Setup supplies the MappedInput polled there and hooks saving of the mapping.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputEventPusher : MonoBehaviour {

	/// <summary>
	/// Opaque handle, so callers can remove a registration without seeing its layer or list.
	/// </summary>
	public class InputTag { }
	/// <summary>
	/// A null list marks a general tag made by MakeGeneralTag rather than a listener tag.
	/// </summary>
	class RealInputTag : InputTag {
		public InputLayer layer;
		public List<InputListener> list;
		public RealInputTag(InputLayer layer, List<InputListener> list) {
			this.layer = layer;
			this.list = list;
		}
	}

	/// <summary>
	/// Which delegate is set decides the listener's kind; for multi-button listeners, button holds
	/// the most recently matched button.
	/// </summary>
	class InputListener {
		public InputButton button;
		public List<InputButton> buttons;
		public MappedInput.ButtonEventFunc func;
		public MappedInput.MoveDirEventFunc moveDirFunc;
		public MappedInput.KeyEventFunc keyFunc;
		public MappedInput.CharEventFunc charFunc;
		public RealInputTag tag;

		public InputListener(RealInputTag tag, InputButton button, MappedInput.ButtonEventFunc func) {
			this.button = button;
			this.func = func;
			this.tag = tag;
		}

		public InputListener(RealInputTag tag, IEnumerable<InputButton> buttons, MappedInput.ButtonEventFunc func) {
			this.buttons = new List<InputButton>(buttons);
			// An empty set leaves button null, and the list gatherers never match an empty list,
			// so such a listener never fires.
			if (this.buttons.Count > 0) this.button = this.buttons[0];
			this.func = func;
			this.tag = tag;
		}

		public InputListener(RealInputTag tag, MappedInput.MoveDirEventFunc func) {
			this.moveDirFunc = func;
			this.tag = tag;
		}

		public InputListener(RealInputTag tag, MappedInput.KeyEventFunc func) {
			this.keyFunc = func;
			this.tag = tag;
		}

		public InputListener(RealInputTag tag, MappedInput.CharEventFunc func) {
			this.charFunc = func;
			this.tag = tag;
		}

		/// <summary>
		/// Dispatch loops check this so that a listener removed by an earlier callback in the same
		/// pass is skipped even though a scratch list still holds it.
		/// </summary>
		public bool IsValid {
			get { return (button != null && func != null) || moveDirFunc != null || keyFunc != null || charFunc != null; }
		}
		public void Invalidate() {
			button = null;
			func = null;
			moveDirFunc = null;
			keyFunc = null;
			charFunc = null;
		}
	}

	SaverOwner saver;
	MappedInput input;
	/// <summary>
	/// Set in OnGUI and consumed (reset to None) in Update.
	/// </summary>
	KeyCode caughtKeyCode;

	/// <summary>
	/// Delay before the first repeat after a direction change; keyRepeatTime is the interval
	/// between later repeats.
	/// </summary>
	float keyRepeatStartTime;
	float keyRepeatTime;
	float repeatTimer;
	float deadZone;

	/// <summary>
	/// Last direction sent to listeners; used to detect changes and the release back into the dead
	/// zone.
	/// </summary>
	Vector2 oldMoveDir = Vector2.zero;

	/// <summary>
	/// Shared by every dispatch helper, each of which clears it first, so only one dispatch can use
	/// it at a time.
	/// </summary>
	List<InputListener> eventScratchList = new List<InputListener>();

	InputLayer savedBaseLayer;
	/// <summary>
	/// Created lazily and never stored in inputLayers, so RemoveListener never drops it.
	/// </summary>
	InputLayer BaseLayer {
		get {
			if (savedBaseLayer == null) savedBaseLayer = new InputLayer(this, 0);
			return savedBaseLayer;
		}
	}
	/// <summary>
	/// Kept sorted by descending Prio, so index 0 is the top layer.
	/// </summary>
	List<InputLayer> inputLayers = new List<InputLayer>();

	/// <summary>
	/// Priorities of 0 or below all share the base layer. A new layer goes before the first lower
	/// priority: with layers [5, 2], prio 3 gives [5, 3, 2], and prio 1 is appended.
	/// </summary>
	InputLayer GetRealLayer(int prio) {
		if (prio <= 0) return BaseLayer;
		for (int a = inputLayers.Count - 1; a >= 0; a--) {
			if (prio == inputLayers[a].Prio) return inputLayers[a];
		}
		InputLayer l = new InputLayer(this, prio);
		for (int a = 0; a < inputLayers.Count; a++) {
			if (inputLayers[a].Prio < prio) {
				inputLayers.Insert(a, l);
				return l;
			}
		}
		inputLayers.Add(l);
		return l;
	}
	InputLayer GetTopLayer() {
		if (inputLayers.Count > 0) return inputLayers[0];
		return BaseLayer;
	}

	/// <summary>
	/// Unsubscribing from the previous saver keeps repeated Setup calls from subscribing twice;
	/// saver is dereferenced, so it must not be null.
	/// </summary>
	public void Setup(SaverOwner saver, MappedInput input,
			float keyRepeatStartTime, float keyRepeatTime, float deadZone) {

		if (this.saver != null) this.saver.OnGatherData -= GatherSaveData;
		this.saver = saver;
		this.input = input;
		saver.OnGatherData += GatherSaveData;
		this.keyRepeatStartTime = keyRepeatStartTime;
		this.keyRepeatTime = keyRepeatTime;
		this.deadZone = deadZone;
	}

	public IInputLayer GetInputLayer(int prio) {
		return GetRealLayer(prio);
	}



	public InputTag AddDownListener(InputButton button, MappedInput.ButtonEventFunc func, int prio) {
		return GetRealLayer(prio).AddDownListener(button, func);
	}
	public InputTag AddMultiDownListener(IEnumerable<InputButton> buttons, MappedInput.ButtonEventFunc func, int prio) {
		return GetRealLayer(prio).AddMultiDownListener(buttons, func);
	}
	public InputTag AddUpListener(InputButton button, MappedInput.ButtonEventFunc func, int prio) {
		return GetRealLayer(prio).AddUpListener(button, func);
	}
	public InputTag AddMultiUpListener(IEnumerable<InputButton> buttons, MappedInput.ButtonEventFunc func, int prio) {
		return GetRealLayer(prio).AddMultiUpListener(buttons, func);
	}
	public InputTag AddMoveDirListener(MappedInput.MoveDirEventFunc func, int prio) {
		return GetRealLayer(prio).AddMoveDirListener(func);
	}
	public InputTag AddKeyDownListener(MappedInput.KeyEventFunc func, int prio) {
		return GetRealLayer(prio).AddKeyDownListener(func);
	}
	public InputTag AddCharEventListener(MappedInput.CharEventFunc func, int prio) {
		return GetRealLayer(prio).AddCharEventListener(func);
	}

	/// <summary>
	/// A null tag, or one not created here, throws. After an empty layer is dropped, a later
	/// registration at the same priority creates a new layer, so an IInputLayer obtained earlier
	/// reports IsActive false from then on.
	/// </summary>
	public void RemoveListener(InputTag tag) {
		var real = (RealInputTag) tag;
		InputLayer layer = real.layer;
		layer.FreeTag(real);
		if (layer.IsEmpty && layer != BaseLayer) {
			inputLayers.Remove(layer);
		}
	}

	private void OnDestroy() {
		if (saver != null) saver.OnGatherData -= GatherSaveData;
	}

	/// <summary>
	/// Runs when the saver gathers data and writes the current mapping into its global storage.
	/// </summary>
	void GatherSaveData() {
		if (input != null) input.SaveMapping(saver.GlobalStorage);
	}

	/// <summary>
	/// Only the top layer decides whether key downs and characters are captured.
	/// </summary>
	bool CatchKeydown() { return GetTopLayer().keyDownListeners.Count > 0; }
	bool CatchChars() { return GetTopLayer().charListeners.Count > 0; }

	/// <summary>
	/// OnGUI can run several times per frame, so the last non-zero key down before Update wins.
	/// </summary>
	private void OnGUI() {
		if (CatchKeydown()) {
			if (Event.current.type == EventType.KeyDown) {
				if (Event.current.keyCode != 0) caughtKeyCode = Event.current.keyCode;
			}
		}
	}

	/// <summary>
	/// Checks joystick buttons 0 to 19 and both shift keys; the lowest-numbered one pressed this
	/// frame is returned.
	/// </summary>
	KeyCode GetSpecialButtonDown() {
		int min = (int) KeyCode.JoystickButton0;
		int max = (int) KeyCode.JoystickButton19;
		for (int n = min; n <= max; n++) {
			if (Input.GetKeyDown((KeyCode) n)) return (KeyCode) n;
		}
		if (Input.GetKeyDown(KeyCode.LeftShift)) return KeyCode.LeftShift;
		if (Input.GetKeyDown(KeyCode.RightShift)) return KeyCode.RightShift;
		return KeyCode.None;
	}


	/// <summary>
	/// The list overload reports which button matched through the ref argument.
	/// </summary>
	interface IInputGatherer {
		bool Gather(InputButton button, MappedInput input);
		bool Gather(List<InputButton> buttons, MappedInput input, ref InputButton btn);
	}


	class ButtonDownGatherer : IInputGatherer {
		public static readonly ButtonDownGatherer Instance = new ButtonDownGatherer();

		bool IInputGatherer.Gather(InputButton button, MappedInput input) {
			return input.IsDown(button);
		}

		bool IInputGatherer.Gather(List<InputButton> buttons, MappedInput input, ref InputButton btn) {
			// Scanning from the end means the last listed button wins when several are pressed
			// together.
			for (int a = buttons.Count - 1; a >= 0; a--) {
				if (input.IsDown(buttons[a])) {
					btn = buttons[a];
					return true;
				}
			}
			return false;
		}
	}

	class ButtonUpGatherer : IInputGatherer {
		public static readonly ButtonUpGatherer Instance = new ButtonUpGatherer();

		bool IInputGatherer.Gather(InputButton button, MappedInput input) {
			return input.IsUp(button);
		}

		bool IInputGatherer.Gather(List<InputButton> buttons, MappedInput input, ref InputButton btn) {
			for (int a = buttons.Count - 1; a >= 0; a--) {
				if (input.IsUp(buttons[a])) {
					btn = buttons[a];
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Matching listeners are collected before any callback runs, and for multi-button listeners
	/// the matched button is written into l.button for the callback. The loop runs backwards and
	/// UpdateEvents reads the result backwards, so callbacks run in registration order: for list
	/// [A, B], the result is [B, A] and dispatch calls A, then B.
	/// </summary>
	private static List<InputListener> GatherInputEvents<T>(List<InputListener> list, MappedInput input, T gatherer, List<InputListener> result)
			where T : IInputGatherer {

		if (result == null) result = new List<InputListener>();
		result.Clear();
		for (int a = list.Count - 1; a >= 0; a--) {
			var l = list[a];
			if (l.buttons != null) {
				if (gatherer.Gather(l.buttons, input, ref l.button)) result.Add(l);
			}
			else {
				if (gatherer.Gather(l.button, input)) result.Add(l);
			}
		}
		return result;
	}

	private static void UpdateEvents<T>(List<InputListener> list, MappedInput input, T gatherer, List<InputListener> scratchList)
			where T : IInputGatherer {

		List<InputListener> events = GatherInputEvents(list, input, gatherer, scratchList);
		for (int a = events.Count - 1; a >= 0; a--) {
			var e = events[a];
			if (e.IsValid) e.func(e.button);
		}
	}

	/// <summary>
	/// Copying the listeners lets callbacks add or remove listeners without disturbing iteration.
	/// Dispatch runs from the end, so the newest listener is called first, the reverse of the
	/// button-event order.
	/// </summary>
	private static void SendMoveEvents(List<InputListener> listeners, Vector2 dir, bool isRepeat, List<InputListener> scratchList) {
		if (scratchList == null) scratchList = new List<InputListener>();
		scratchList.Clear();
		scratchList.AddRange(listeners);
		List<InputListener> events = scratchList;
		for (int a = events.Count - 1; a >= 0; a--) {
			var e = events[a];
			if (e.IsValid) e.moveDirFunc(dir, isRepeat);
		}
	}
	
	private static void SendKeydownEvents(List<InputListener> listeners, KeyCode key, List<InputListener> scratchList) {
		if (scratchList == null) scratchList = new List<InputListener>();
		scratchList.Clear();
		scratchList.AddRange(listeners);
		List<InputListener> events = scratchList;
		for (int a = events.Count - 1; a >= 0; a--) {
			var e = events[a];
			if (e.IsValid) e.keyFunc(key);
		}
	}

	private static void SendCharEvents(List<InputListener> listeners, char c, List<InputListener> scratchList) {
		if (scratchList == null) scratchList = new List<InputListener>();
		scratchList.Clear();
		scratchList.AddRange(listeners);
		List<InputListener> events = scratchList;
		for (int a = events.Count - 1; a >= 0; a--) {
			var e = events[a];
			if (e.IsValid) e.charFunc(c);
		}
	}

	/// <summary>
	/// Matches the tag by reference; invalidating the listener stops any scratch-list copy from
	/// calling it.
	/// </summary>
	private static bool RemoveFromList(List<InputListener> list, InputTag tag) {
		for (int a = list.Count - 1; a >= 0; a--) {
			var l = list[a];
			if (l.tag == tag) {
				l.Invalidate();
				list.RemoveAt(a);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With deadZone 0.2, the threshold on the squared length is 0.04. A jump from (0,0) to (1,0)
	/// has a squared difference of 1, which is over 0.25, so it is sent with isRepeat false and the
	/// timer is set to keyRepeatStartTime. While the direction is held, each expiry sends it with
	/// isRepeat true and resets the timer to keyRepeatTime. Returning inside the dead zone sends
	/// one zero vector.
	/// </summary>
	void UpdateMoveDir() {
		var dir = input.GetMoveDir();
		if (dir.sqrMagnitude > deadZone * deadZone) {
			repeatTimer -= Time.deltaTime;
			var diff = dir - oldMoveDir;
			// A change counts only if the difference is longer than 0.5; smaller drift waits for
			// the repeat timer.
			bool hasChanged = diff.sqrMagnitude > 0.25f;

			if (hasChanged || repeatTimer <= 0) {
				oldMoveDir = dir;
				repeatTimer = hasChanged ? keyRepeatStartTime : keyRepeatTime;

				SendMoveEvents(GetTopLayer().moveDirEventListeners, dir, !hasChanged, eventScratchList);
			}
		}
		else if (oldMoveDir.sqrMagnitude > deadZone * deadZone) {
			oldMoveDir = Vector2.zero;
			SendMoveEvents(GetTopLayer().moveDirEventListeners, Vector2.zero, false, eventScratchList);
		}
	}

	void UpdateChars() {
		// Shadows the input field; each character typed this frame is dispatched separately.
		var input = Input.inputString;
		var list = GetTopLayer().charListeners;
		for (int a = 0; a < input.Length; a++) {
			SendCharEvents(list, input[a], eventScratchList);
		}
	}

	/// <summary>
	/// The top layer is looked up again for each step, so a callback that adds or removes a layer
	/// changes which layer later steps use in the same frame.
	/// </summary>
	void Update() {
		if (CatchKeydown()) {
			if (caughtKeyCode == KeyCode.None) caughtKeyCode = GetSpecialButtonDown();
			if (caughtKeyCode != KeyCode.None) {
				KeyCode key = caughtKeyCode;
				caughtKeyCode = KeyCode.None;
				SendKeydownEvents(GetTopLayer().keyDownListeners, key, eventScratchList);
			}
		}

		if (CatchChars()) UpdateChars();

		UpdateEvents(GetTopLayer().downEventListeners, input, ButtonDownGatherer.Instance, eventScratchList);
		UpdateEvents(GetTopLayer().upEventListeners, input, ButtonUpGatherer.Instance, eventScratchList);
		if (GetTopLayer().moveDirEventListeners.Count > 0) UpdateMoveDir();
	}

	public interface IInputLayer {
		int Prio { get; }
		bool IsActive { get; }
		InputTag MakeGeneralTag();
	}

	/// <summary>
	/// Holds one listener list per event kind; general tags count toward IsEmpty, so they keep a
	/// layer alive without listeners.
	/// </summary>
	class InputLayer : IInputLayer {
		InputEventPusher owner;

		public int Prio { get; private set; }

		public List<InputListener> downEventListeners = new List<InputListener>();
		public List<InputListener> upEventListeners = new List<InputListener>();
		public List<InputListener> moveDirEventListeners = new List<InputListener>();
		public List<InputListener> keyDownListeners = new List<InputListener>();
		public List<InputListener> charListeners = new List<InputListener>();
		List<InputTag> generalTags = new List<InputTag>();

		public InputLayer(InputEventPusher owner, int prio) {
			this.owner = owner;
			this.Prio = prio;
		}


		public bool IsEmpty {
			get { return
				downEventListeners.Count == 0 &&
				upEventListeners.Count == 0 &&
				moveDirEventListeners.Count == 0 &&
				keyDownListeners.Count == 0 &&
				charListeners.Count == 0 &&
				generalTags.Count == 0;
			}
		}

		public bool IsActive { get { return owner != null && owner.GetTopLayer() == this; } }

		RealInputTag MakeTag(List<InputListener> list) {
			return new RealInputTag(this, list);
		}

		public InputTag AddDownListener(InputButton button, MappedInput.ButtonEventFunc func) {
			var listener = new InputListener(MakeTag(downEventListeners), button, func);
			downEventListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddMultiDownListener(IEnumerable<InputButton> buttons, MappedInput.ButtonEventFunc func) {
			var listener = new InputListener(MakeTag(downEventListeners), buttons, func);
			downEventListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddUpListener(InputButton button, MappedInput.ButtonEventFunc func) {
			var listener = new InputListener(MakeTag(upEventListeners), button, func);
			upEventListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddMultiUpListener(IEnumerable<InputButton> buttons, MappedInput.ButtonEventFunc func) {
			var listener = new InputListener(MakeTag(upEventListeners), buttons, func);
			upEventListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddMoveDirListener(MappedInput.MoveDirEventFunc func) {
			var listener = new InputListener(MakeTag(moveDirEventListeners), func);
			moveDirEventListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddKeyDownListener(MappedInput.KeyEventFunc func) {
			var listener = new InputListener(MakeTag(keyDownListeners), func);
			keyDownListeners.Add(listener);
			return listener.tag;
		}
		public InputTag AddCharEventListener(MappedInput.CharEventFunc func) {
			var listener = new InputListener(MakeTag(charListeners), func);
			charListeners.Add(listener);
			return listener.tag;
		}
		/// <summary>
		/// A tag with no list; passing it to RemoveListener frees it and may drop the layer.
		/// </summary>
		public InputTag MakeGeneralTag() {
			var tag = MakeTag(null);
			generalTags.Add(tag);
			return tag;
		}
		/// <summary>
		/// Removes the tag from this layer only; only RemoveListener drops an empty layer from the
		/// owner.
		/// </summary>
		public void FreeGeneralTag(InputTag tag) { generalTags.Remove(tag); }

		public void FreeTag(RealInputTag tag) {
			if (tag.list == null) {
				generalTags.Remove(tag);
			}
			else {
				RemoveFromList(tag.list, tag);
			}
		}
	}
}
