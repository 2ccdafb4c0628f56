/*
 * Fades a screen overlay through a FadeTweener. Each fader registers in a static list on Awake and
 * starts disabled; StartFade enables it, and Update counts down, feeds the tweener a progress from
 * 0 to 1, then disables itself, hides the tweener when isIn is false, and calls onDone once. The
 * static helpers choose a fader by name, hide the others and set the screen position.
 * PrepareFadeOut shows the overlay at once and returns a callback that starts the fade later.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverlayFader : MonoBehaviour {
	public delegate void OnDoneFunc();
	public delegate void OnStartFunc(Vector3? screenPos);

	[SerializeField] FadeTweener _tweener;

	OnDoneFunc onDone;
	bool isIn;
	float timer;
	float timeScale;

	static List<OverlayFader> allFaders = new List<OverlayFader>();

	void Awake() {
		// Disabled so Update runs only while a fade is in progress.
		this.enabled = false;
		allFaders.Add(this);
	}

	void OnDestroy() {
		allFaders.Remove(this);
	}

	void Hide() {
		_tweener.gameObject.SetActive(false);
	}

	public void StartFade(Color start, Color target, float time, bool isIn, OnDoneFunc onDone) {
		this.onDone = onDone;
		_tweener.gameObject.SetActive(true);
		_tweener.SetColors(start, target);
		this.isIn = isIn;
		timer = time;
		// Stored as a reciprocal so Update can turn the remaining time into a fraction with a
		// multiply.
		timeScale = 1 / time;
		if(isIn) {
			_tweener.Show(false);
		} else {
			_tweener.Hide(false);
		}
		this.enabled = true;
	}

	void Update() {
		timer -= Time.deltaTime;
		// Remaining fraction, e.g. time 2 with 0.5 left gives 0.25, or 0.75 when fading in, so
		// fade-in progress rises while fade-out progress falls.
		float time = Mathf.Clamp01(timer * timeScale);
		if(isIn) {
			time = 1 - time;
		}
		_tweener.ForceUpdate(time, Time.deltaTime, isIn);

		if(timer <= 0) {
			// onDone is cleared before it is called, so a callback that starts another fade keeps
			// its own new onDone.
			OnDoneFunc temp = onDone;
			onDone = null;
			this.enabled = false;
			if(!isIn) {
				_tweener.gameObject.SetActive(false);
			}
			if(temp != null) {
				temp();
			}
		}
	}

	/// <summary>
	/// Tries the registered faders by name first, then a scene-wide search by name, then the first
	/// fader that search found; returns null only if the search finds none.
	/// </summary>
	static OverlayFader GetFader(string wanted) {
		// search existing faders
		for(int i = 0; i < allFaders.Count; ++i) {
			if(allFaders[i].name == wanted) {
				return allFaders[i];
			}
		}
		// find disabled faders
		OverlayFader[] faders = FindObjectsOfType<OverlayFader>();
		for(int i = 0; i < faders.Length; ++i) {
			if(faders[i].name == wanted) {
				return faders[i];
			}
		}
		// if not found, try for first
		return faders.Length > 0 ? faders[0] : null;
	}

	static void SetupScreenPos(FadeEffectData data, OverlayFader fader, Vector3? screenPos) {
		// set position if needed
		if(screenPos != null && data.UseScreenPos) {
			fader._tweener.SetScreenPos(screenPos.Value);
		} else {
			fader._tweener.ResetScreenPos();
		}
	}

	public static void StartFade(FadeEffectData data, bool fadeIn, OnDoneFunc onDone, Vector3? screenPos) {
		OverlayFader fader = GetFader(data.FaderName);
		if(fader != null) {
			// hide all other faders
			for(int i = 0; i < allFaders.Count; ++i) {
				if(allFaders[i] != fader) {
					allFaders[i].Hide();
				}
			}

			SetupScreenPos(data, fader, screenPos);

			fader.StartFade(data.StartColor, data.TargetColor, data.FadeOutTime, fadeIn, onDone);
		} else {
			// With no fader, onDone is still called at once so callers waiting on it carry on.
			Debug.LogWarning("Wanted fader (" + data.name + ") but no faders found");
			if(onDone != null) {
				onDone();
			}
		}
	}

	public static OnStartFunc PrepareFadeOut(FadeEffectData data, OnDoneFunc onDone) {
		OverlayFader fader = GetFader(data.FaderName);
		if(fader != null) {
			fader._tweener.SetColors(data.StartColor, data.TargetColor);
			fader._tweener.Show(false);
			// Progress 1 shows the overlay fully at once, before the returned callback starts the
			// fade.
			fader._tweener.ForceUpdate(1, Time.deltaTime, false);
			return (pos) => {
				SetupScreenPos(data, fader, pos);

				fader.StartFade(data.StartColor, data.TargetColor, data.FadeInTime, false, onDone);
			};
		} else {
			// Without a fader, the returned callback just completes, ignoring the position.
			return (pos) => {
				if(onDone != null) {
					onDone();
				}
			};
		}
	}
}
