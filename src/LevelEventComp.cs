/*
 * Base for level event components. The public Init, StartEvent, StopEvent and UpdateEvent calls
 * forward to protected virtual hooks that subclasses override. Init also stores the owning event
 * for subclasses to use.
 */
using UnityEngine;

public abstract class LevelEventComp : MonoBehaviour
{
	protected LevelEvent owner;

	protected virtual void DoInit(LevelEvent owner) { }

	public void Init(LevelEvent owner)
	{
		this.owner = owner;
		DoInit(owner);
	}

	protected virtual void DoStartEvent(float startTime) { }

	public void StartEvent(float startTime)
	{
		DoStartEvent(startTime);
	}

	protected virtual void DoStopEvent() { }

	public void StopEvent()
	{
		DoStopEvent();
	}

	protected virtual void DoUpdateEvent(float t) { }

	public void UpdateEvent(float t)
	{
		DoUpdateEvent(t);
	}
}
