using UnityEngine;

/// <summary>
/// Fires when its countdown of _time seconds runs out. The countdown runs from activation when
/// _startOnActivate is set, otherwise once StartTimer is called; PauseTimer holds it, RestartTimer
/// runs it again from the full time and ZeroTimer makes it run out at once.
/// </summary>
public class TimerTrigger : RoomTrigger, IBaseUpdateable, IUpdatable
{
	[SerializeField]
	private float _time = 1f;
	[SerializeField]
	private bool _startOnActivate = true;

	private float timer;
	private bool running;

	void IUpdatable.UpdateObject()
	{
		if (!running)
		{
			return;
		}
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			running = false;
			Fire();
		}
	}

	protected override void DoActivate(LevelRoom room)
	{
		timer = _time;
		running = _startOnActivate;
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		running = false;
		base.DoDeactivate(room);
	}

	public void StartTimer()
	{
		if (timer > 0f)
		{
			running = true;
		}
	}

	public void PauseTimer()
	{
		running = false;
	}

	public void RestartTimer()
	{
		timer = _time;
		running = true;
	}

	public void ZeroTimer()
	{
		timer = 0f;
		running = true;
	}
}
