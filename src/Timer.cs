using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Countdown that runs its callback at most once, when the remaining time reaches zero or below.
/// </summary>
public class Timer
{
	public delegate void OnDoneFunc();
	private OnDoneFunc onDone;
	
	private float timeScale; // Used for percentage getter
	private float timer;
	private bool paused;
	
	public Timer(float time, OnDoneFunc onDone)
	{
		timer = time;
		// For example, a time of 4 gives a timeScale of 0.25, so with 1 second left Percent is
		// 0.75.
		timeScale = 1f / time;
		this.onDone = onDone;
	}
	
	/// <summary>
	/// Returns true whenever unpaused time is at or below zero. Only the first such call invokes
	/// onDone.
	/// </summary>
	public bool Update(float dt)
	{
		if(!paused)
		{
			timer -= dt;
			
			if(timer <= 0f)
			{
				OnDoneFunc func = onDone; // Null it before we invoke, since the receiver might add even more timers
				onDone = null;
				
				if(func != null)
					func();
				
				return true;
			}
		}
		return false;
	}
	
	public bool Paused { get{ return paused; } set{ paused = value; } }
	
	public void Stop()
	{
		// Make sure it is removed next update without changing the array
		// (we are probably iterating over it as this is being called)
		
		timer = 0f;
		onDone = null;
	}
	
	public bool IsDone { get { return timer <= 0f; } }
	public float Percent { get { return 1f - Mathf.Clamp01(timer * timeScale); } }
}


/// <summary>
/// Finished timers leave null slots that StartNew refills, so the list only grows when every slot
/// is busy.
/// </summary>
public class TimerOwner
{
	private List<Timer> timers = new List<Timer>();
	
	public Timer StartNew(float time, Timer.OnDoneFunc onDone)
	{
		Timer ret = new Timer(time, onDone);
		
		for(int i = timers.Count - 1; i >= 0; i--)
		{
			if(timers[i] == null)
			{
				timers[i] = ret;
				return ret;
			}
		}
		
		timers.Add(ret);
		return ret;
	}
	
	public void Update(float dt)
	{
		for(int i = timers.Count - 1; i >= 0; i--)
		{
			if(timers[i] != null && timers[i].Update(dt))
				timers[i] = null;
		}
	}
}
