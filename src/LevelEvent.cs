using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something that happens in a level for a while: its conditions (LevelEventCondition parts on it
/// and below it) decide whether it can fire; once started, its LevelEventComp parts follow its
/// progress from 0 to 1 until its timer runs out. Timer is the time left, StartTime the time the
/// run started with; a run resumed from saved values goes on where it stopped.
/// </summary>
public class LevelEvent : MonoBehaviour
{
	[SerializeField]
	private Range _duration = new Range(10f, 10f);

	private List<LevelEventComp> comps;
	private List<LevelEventCondition> conditions;
	private float timer;
	private float startTime;

	public float Timer { get { return timer; } }

	public float StartTime { get { return startTime; } }

	/// <summary>
	/// Events are often kept in assets, where Awake never runs, so the parts are gathered on
	/// first use.
	/// </summary>
	private void Setup()
	{
		if (comps != null)
			return;
		comps = new List<LevelEventComp>(GetComponentsInChildren<LevelEventComp>(true));
		conditions = LevelEventCondition.GetChildConditions(gameObject, true);
		for (int i = 0; i < comps.Count; i++)
			comps[i].Init(this);
		for (int i = 0; i < conditions.Count; i++)
			conditions[i].Init(this);
	}

	public bool CanFire
	{
		get
		{
			Setup();
			for (int i = 0; i < conditions.Count; i++)
			{
				if (!conditions[i].CanStart())
					return false;
			}
			return true;
		}
	}

	private float Progress
	{
		get { return startTime > 0f ? Mathf.Clamp01(1f - timer / startTime) : 1f; }
	}

	/// <summary>
	/// Starts a run: a new one (no start time) takes its length from the duration; a resumed one
	/// has timer left of startTime.
	/// </summary>
	public void StartEvent(float timer, float startTime)
	{
		Setup();
		if (startTime <= 0f)
		{
			startTime = _duration.randomValue;
			timer = startTime;
		}
		this.startTime = startTime;
		this.timer = timer;
		float t = Progress;
		for (int i = 0; i < comps.Count; i++)
			comps[i].StartEvent(t);
	}

	/// <summary>
	/// Moves the run on by dt; true once it has finished.
	/// </summary>
	public bool UpdateEvent(float dt)
	{
		timer -= dt;
		float t = Progress;
		for (int i = 0; i < comps.Count; i++)
			comps[i].UpdateEvent(t);
		return timer <= 0f;
	}

	public void StopEvent()
	{
		if (comps == null)
			return;
		for (int i = 0; i < comps.Count; i++)
			comps[i].StopEvent();
	}
}
