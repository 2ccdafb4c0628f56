/*
 * Drives a timed GUI animation by passing a progress value between 0 and 1 to a set of GuiAnimNode
 * objects each frame. During setup, each node builds a state object for this animator with
 * MakeState. PlayAnim sends StartAnim or EndAnim to the nodes, and Update then advances a timer
 * and calls UpdateAnim. An animator with a _reference builds its own state over the reference's
 * nodes, and its Update uses the reference's _time and _loopMode. Setup must run before play:
 * Awake runs it, and PlayAnim runs it again lazily if it has not happened.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiAnimator : MonoBehaviour {
	public enum LoopMode {
		Dont,
		Loop,
		PingPong
	}
	public delegate void OnDoneFunc();

	/// <summary>
	/// One playback of a node list: the nodes, the per-owner node states, and the direction and
	/// timer. It is a struct, so every method that changes it takes it by ref.
	/// </summary>
	private struct AnimState {
		public GuiAnimNode[] nodes;
		public object[] nodeStates;
		public bool isSetup;

		public bool isPlaying;
		public bool isReverse;
		public bool playingIn;
		public float timer;
		public OnDoneFunc onDone;
	}

	[SerializeField]
	private LoopMode _loopMode;
	[SerializeField]
	private GuiAnimNode[] _nodes;
	[SerializeField]
	private float _time = 1.0f;
	[SerializeField]
	private GuiAnimator _reference;
	private AnimState mainState;
	
	/// <summary>
	/// Acts only once per state, and later calls return without changing anything. The node states
	/// are made with the given owner, so a referencing animator gets states tied to itself. A null
	/// node array becomes an empty one.
	/// </summary>
	private static void Setup(ref AnimState state, GuiAnimator owner, GuiAnimNode[] nodes, bool asRef) {
		if (!state.isSetup) {
			state.isSetup = true;
			if (nodes != null) {
				state.nodes = nodes;
				state.nodeStates = new object[nodes.Length];
				for (int i = nodes.Length - 1; i >= 0; i--) {
					GuiAnimNode node = nodes[i];
					if (node != null) {
						state.nodeStates[i] = node.MakeState(owner, asRef);
					}
				}
			} else {
				state.nodes = new GuiAnimNode[]{};
			}
		}
	}

	/// <summary>
	/// Taking the state by value is enough here, because the method only reads the node arrays.
	/// </summary>
	private static void SendBegin(AnimState state) {
		if (state.nodes != null) {
			for (int i = state.nodes.Length - 1; i >= 0; i--) {
				GuiAnimNode aNode = state.nodes[i];
				if (aNode != null) {
					aNode.StartAnim(state.nodeStates[i]);
				}
			}
		}
	}
	
	private static void SendEnd(AnimState state) {
		if (state.nodes != null) {
			for (int i = state.nodes.Length - 1; i >= 0; i--) {
				GuiAnimNode aNode = state.nodes[i];
				if (aNode != null) {
					aNode.EndAnim(state.nodeStates[i]);
				}
			}
		}
	}

	/// <summary>
	/// Forward play starts at t=0 after StartAnim. Reverse play starts at t=1 after EndAnim, and
	/// playingIn=false makes UpdateState count down from 1 to 0.
	/// </summary>
	private static void PlayAnim(ref AnimState state, bool reverse, OnDoneFunc onDone) {
		state.isPlaying = true;
		state.isReverse = reverse;
		state.timer = 0.0f;
		state.onDone = onDone;
		if (!reverse) {
			SendBegin(state);
			UpdateTime(0.0f, state);
		} else {
			SendEnd(state);
			UpdateTime(1.0f, state);
		}
		state.playingIn = !reverse;
	}

	/// <summary>
	/// Sends the boundary message opposite to the one PlayAnim sent, but only if playback was
	/// running. onDone is cleared before it is invoked, so a callback that starts a new play keeps
	/// its own callback.
	/// </summary>
	private static void StopAnim(ref AnimState state) {
		bool wasPlaying = state.isPlaying;
		state.isPlaying = false;
		if (wasPlaying) {
			if (!state.isReverse) {
				SendEnd(state);
			} else {
				SendBegin(state);
			}
		}
		OnDoneFunc saveOnDone = state.onDone;
		state.onDone = null;
		if (saveOnDone != null) {
			saveOnDone();
		}
	}

	/// <summary>
	/// Every non-null node gets the same progress t, together with its own state object.
	/// </summary>
	private static void UpdateTime(float t, AnimState state) {
		if (state.nodes != null) {
			for (int i = state.nodes.Length - 1; i >= 0; i--) {
				GuiAnimNode aNode = state.nodes[i];
				if (aNode != null) {
					aNode.UpdateAnim(t, state.nodeStates[i]);
				}
			}
		}
	}

	/// <summary>
	/// Built on first access from _nodes and keyed by RefName. The loop runs from the end, so with
	/// duplicate names the node with the lowest index wins. Later changes to _nodes are not picked
	/// up.
	/// </summary>
	private Dictionary<string, GuiAnimNode> savedNodeLookup;
	private Dictionary<string, GuiAnimNode> NodeLookup {
		get {
			if (savedNodeLookup == null) {
				savedNodeLookup = new Dictionary<string, GuiAnimNode>();
				if (_nodes != null) {
					for (int i = _nodes.Length - 1; i >= 0; i--) {
						GuiAnimNode node = _nodes[i];
						if (node != null) {
							savedNodeLookup[node.RefName] = node;
						}
					}
				}
			}
			return savedNodeLookup;
		}
	}

	public GuiAnimNode GetNodeByReference(string refName) {
		Dictionary<string, GuiAnimNode> lookup = NodeLookup;
		GuiAnimNode found;
		if (lookup.TryGetValue(refName, out found)) {
			return found;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Runs on the referenced animator. It makes sure that animator has set itself up, then returns
	/// a new state over its nodes with asRef true, owned by the caller.
	/// </summary>
	private AnimState SetupReference(GuiAnimator owner) {
		if (!mainState.isSetup) {
			SetupThis();
		}
		AnimState result = new AnimState();
		Setup(ref result, owner, _nodes, true);
		return result;
	}

	private bool isInited;
	/// <summary>
	/// Without a reference, mainState is set up over this animator's own nodes. With one, the state
	/// is copied from the reference's SetupReference, and only the first time.
	/// </summary>
	private void SetupThis() {
		if (!isInited && _nodes != null) {
			for (int i = _nodes.Length - 1; i >= 0; i--) {
				GuiAnimNode aNode = _nodes[i];
				aNode.Init(this);
			}
		}
		if (_reference == null) {
			Setup(ref mainState, this, _nodes, false);
		} else if (!mainState.isSetup) {
			mainState = _reference.SetupReference(this);
		}
	}

	void Awake() {
		SetupThis();
	}
	
	public void PlayAnim(bool reverse = false, OnDoneFunc onDone = null) {
		// Re-enabling the component makes Unity call Update, which advances the timer.
		enabled = true;
		if (!mainState.isSetup) {
			SetupThis();
		}
		PlayAnim(ref mainState, reverse, onDone);
	}
	public void StopAnim() {
		// Disabling the component stops Update. StopAnim still sends the end message and runs
		// onDone.
		enabled = false;
		StopAnim(ref mainState);
	}

	/// <summary>
	/// Returns false once the state is not playing or has finished. Example with _time=2: a timer
	/// of 2.5 gives t=min(1,1.25)=1. PingPong then flips direction and leaves the timer at 0.5,
	/// Loop only leaves it at 0.5, and Dont stops. For a referencing animator this runs on the
	/// reference, so _time and _loopMode come from there.
	/// </summary>
	private bool UpdateState(ref AnimState state) {
		if (!state.isPlaying) {
			return false;
		}
		state.timer += Time.deltaTime;
		float t = Mathf.Min(1.0f, state.timer/_time);
		if (!state.playingIn) {
			t = 1.0f - t;
		}
		UpdateTime(t, state);
		if (state.timer >= _time) {
			if (_loopMode == LoopMode.PingPong) {
				state.playingIn = !state.playingIn;
				state.timer -= _time;
			} else if (_loopMode == LoopMode.Loop) {
				state.timer -= _time;
			} else {
				StopAnim(ref state);
				return false;
			}
		}
		return true;
	}

	void Update() {
		// The reference advances this animator's own mainState. The component disables itself once
		// playback ends.
		if (_reference != null) {
			if (!_reference.UpdateState(ref mainState)) {
				enabled = false;
			}
		} else {
			if (!UpdateState(ref mainState)) {
				enabled = false;
			}
		}
	}

	/// <summary>
	/// True only while the component is enabled and the state is still playing.
	/// </summary>
	public bool IsPlaying {
		get {
			return enabled && mainState.isPlaying;
		}
	}
}
