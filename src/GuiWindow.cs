/*
 * Shows and hides a window with optional animations. Show activates the object and its interaction
 * layer, then plays the intro animation on the first show or otherwise one chosen for the source
 * window. Hide turns input off and plays an out animation whose end deactivates the object.
 * currAnim tracks the running animation, so each Show, Hide or StopAnimation stops it first.
 */
using System;
using System.Linq;
using UnityEngine;


public class GuiWindow : GuiNode {
	[SerializeField] private bool _startHidden;
	[SerializeField] private GuiInteractionLayer _interactionLayer;
	[SerializeField] private GuiAnimator _firstAnim;
	[SerializeField] private GuiAnimator _animator;
	[SerializeField] private GuiAnimator _outAnim;
	/// <summary>
	/// Overrides per source or target window; because SelectAnimator scans from the end, later
	/// entries win over earlier ones for the same window.
	/// </summary>
	[SerializeField] private PerWindowAnim[] _perWndAnim;
	private GuiAnimator currAnim;
	private bool firstTime = true;

	private OnVoidFunc onDone = null;

	[Serializable]
	public class PerWindowAnim {
		public GuiWindow wnd;
		public GuiAnimator inAnim;
		public GuiAnimator outAnim;
		public bool fallbackIn = true;
		public bool fallbackOut = true;
	}

	override protected void OnConnected(GuiBindInData inData, GuiBindData outData) {
		if (_startHidden) {
			Hide(null);
		}
	}

	private GuiAnimator SelectAnimator(GuiWindow wnd, bool isIn) {
		if (_perWndAnim != null && _perWndAnim.Length > 0) {
			for (int i = _perWndAnim.Length - 1; i >= 0; i--) {
				PerWindowAnim pwa = _perWndAnim[i];
				if (pwa.wnd == wnd) {
					if (isIn) {
						// A null override with fallback enabled uses the default animator; with
						// fallback off, null comes back and no animation plays.
						if (pwa.inAnim == null && pwa.fallbackIn) {
							return _animator;
						}
						return pwa.inAnim;
					} else {
						if (pwa.outAnim == null && pwa.fallbackOut) {
							return _outAnim;
						}
						return pwa.outAnim;
					}
				}
			}
		}
		if (isIn) {
			return _animator;
		} else {
			return _outAnim;
		}
	}

	public void Show(OnVoidFunc onDone = null, GuiWindow from = null) {
		if (currAnim != null) {
			currAnim.StopAnim();
			currAnim = null;
		}

		this.onDone = onDone;
		if (_interactionLayer != null) {
			_interactionLayer.IsActive = true;
		}
		gameObject.SetActive(true);

		bool first = firstTime;
		firstTime = false;

		GuiAnimator playAnim = null;
		if (_firstAnim != null && first) {
			playAnim = _firstAnim;
		} else if (_animator != null) {
			// Only reached when _animator is set, so a window that has only per-window in
			// animations plays none.
			playAnim = SelectAnimator(from, true);
		}

		if (playAnim != null) {
			currAnim = playAnim;
			playAnim.PlayAnim(false, null);
		}
	}

	private void DoHide() {
		gameObject.SetActive(false);
	}
	public void Hide(GuiWindow next = null) {
		if (_interactionLayer != null) {
			_interactionLayer.IsActive = false;
		}
		if (currAnim != null) {
			currAnim.StopAnim();
			currAnim = null;
		}
		GuiAnimator playAnim = SelectAnimator(next, false);
		if (playAnim != null) {
			// The in animator, when it is selected for hiding, gets true as the first argument;
			// every other animator gets false.
			if (playAnim == _animator) {
				playAnim.PlayAnim(true, DoHide);
			} else {
				playAnim.PlayAnim(false, DoHide);
			}
			currAnim = playAnim;
		} else {
			DoHide();
		}
		// The callback runs right after the out animation starts, not when it ends, and is cleared
		// before it is invoked so a Show called from inside it can store a new one.
		if (onDone != null) {
			var onDoneTmp = onDone;
			onDone = null;
			onDoneTmp(ObjectTag);
		}
	}

	public void Reset() {
		firstTime = true;
	}

	public bool IsIntroAnimating {
		get {
			return currAnim != null && currAnim == _firstAnim && currAnim.IsPlaying;
		}
	}

	public void StopAnimation() {
		if (currAnim != null) {
			currAnim.StopAnim();
			currAnim = null;
		}
	}
}
