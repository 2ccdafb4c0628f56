/*
 * Makes a target object blink for a set time when a saved variable holds a matching value, then
 * leaves it shown, or hidden when _hideOnBlink is set. Check decides whether to blink. A prevent
 * variable that loads true stops it. Otherwise the blink variable must be non-empty and either
 * match a listed value, or the scene must be listed, or the scene's map must name a listed world.
 * Enabled blinkers sit in a static list, so CheckAllBlinkers can run Check again on each one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverlayBlinker : UpdateBehaviour, IBaseUpdateable, IUpdatable
{
	void IUpdatable.UpdateObject()
	{
		if (!this.blink)
		{
			return;
		}
		this.timer += Time.deltaTime;
		// Samples the curve at the phase within the current loop; for example, a 0.5 s loop at
		// timer 1.2 s samples at 0.4.
		float num = this._curve.Evaluate(Mathf.Repeat(this.timer, this._loopTime) / this._loopTime);
		if (this.timer > this._blinkTime)
		{
			this.blink = false;
			this._target.SetActive(!this._hideOnBlink);
		}
		else
		{
			// A curve value below 0.5 shows the target, and _hideOnBlink flips that through the
			// XOR.
			this._target.SetActive(num < 0.5f ^ this._hideOnBlink);
		}
	}

	private bool CheckValues(string value, string[] list)
	{
		return list != null && Array.IndexOf<string>(list, value) != -1;
	}

	private bool ShouldBlink(string value)
	{
		// The scene and world checks are reached only with a non-empty value, even though they do
		// not read it.
		if (!string.IsNullOrEmpty(value))
		{
			if (this.CheckValues(value, this._blinkIfValues))
			{
				return true;
			}
			string text = Application.loadedLevelName;
			if (this.CheckValues(text, this._blinkIfScenes))
			{
				return true;
			}
			// Loads the map asset named after the scene from Resources under Maps/. A missing
			// asset or an empty world name means no blink.
			MapData mapData = Resources.Load<MapData>("Maps/" + text);
			if (mapData != null && !string.IsNullOrEmpty(mapData.WorldMap))
			{
				string value2 = mapData.WorldMap;
				return this.CheckValues(value2, this._blinkIfWorlds);
			}
		}
		return false;
	}

	private bool PreventBlink()
	{
		if (string.IsNullOrEmpty(this._preventBlinkVar))
		{
			return false;
		}
		string name;
		IDataSaver saverAndName = this._saver.GetSaverAndName(this._preventBlinkVar, out name, true);
		return saverAndName != null && saverAndName.LoadBool(name);
	}

	private bool CheckShouldBlink()
	{
		if (this.PreventBlink())
		{
			return false;
		}
		string name;
		IDataSaver saverAndName = this._saver.GetSaverAndName(this._blinkVar, out name, true);
		if (saverAndName != null)
		{
			bool flag = this.ShouldBlink(saverAndName.LoadData(name));
			// Clearing the variable after a match makes each setting of it trigger a single match.
			if (flag && this._clearVar)
			{
				saverAndName.ClearValue(name);
			}
			return flag;
		}
		return false;
	}

	private void Check()
	{
		bool flag = this.CheckShouldBlink();
		// The timer restarts only when blinking begins, so a repeat check during a blink keeps its
		// progress.
		if (flag && !this.blink)
		{
			this.timer = 0f;
		}
		this.blink = flag;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (!OverlayBlinker.allBlinkers.Contains(this))
		{
			OverlayBlinker.allBlinkers.Add(this);
		}
		this.Check();
	}

	protected override void OnDisable()
	{
		OverlayBlinker.allBlinkers.Remove(this);
		// Disabling mid-blink puts the target in its end state, so it is not left in whatever
		// blink phase it had reached.
		if (this.blink)
		{
			this.blink = false;
			if (this._target != null)
			{
				this._target.SetActive(!this._hideOnBlink);
			}
		}
		base.OnDisable();
	}

	protected override UpdatableLayer GetUpdatableLayer()
	{
		return this._pauseLayer;
	}

	public static void CheckAllBlinkers()
	{
		for (int i = OverlayBlinker.allBlinkers.Count - 1; i >= 0; i--)
		{
			OverlayBlinker.allBlinkers[i].Check();
		}
	}

	[SerializeField]
	private SaverOwner _saver;

	[SerializeField]
	private string _blinkVar;

	[SerializeField]
	private string _preventBlinkVar;

	[SerializeField]
	private string[] _blinkIfValues;

	[SerializeField]
	private string[] _blinkIfScenes;

	[SerializeField]
	private string[] _blinkIfWorlds;

	[SerializeField]
	private AnimationCurve _curve;

	[SerializeField]
	private float _loopTime;

	[SerializeField]
	private float _blinkTime;

	[SerializeField]
	private GameObject _target;

	[SerializeField]
	private bool _hideOnBlink;

	[SerializeField]
	private UpdatableLayer _pauseLayer;

	[SerializeField]
	private bool _clearVar = true;

	private float timer;

	private bool blink;

	/// <summary>
	/// Shared by every instance: an entry is added on enable, with duplicates skipped, and removed
	/// on disable.
	/// </summary>
	private static List<OverlayBlinker> allBlinkers = new List<OverlayBlinker>();
}
