/*
 * Mirrors the fire state of other triggers. When a source in _aliasFrom fires, this trigger fires;
 * with _countAll, it fires only once every other non-null source reports IsFired. Any source
 * unfiring unfires this trigger. Disabling this trigger disables every source, and hints can be
 * delegated to the sources.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Triggers/Alias trigger")]
public class AliasTrigger : RoomTrigger
{
	[SerializeField]
	private RoomTrigger[] _aliasFrom = null;
	[SerializeField]
	private bool _countAll = false;
	[SerializeField]
	private bool _delegateHints = false;

	protected override void DoPopulateHintList(List<RoomTrigger> triggers)
	{
		if(_delegateHints)
		{
			// When delegating, the sources add themselves through their own unfired checks instead
			// of this trigger.
			for(int i = 0; i < _aliasFrom.Length; i++)
			{
				RoomTrigger trig = _aliasFrom[i];
				if(trig != null)
				{
					trig.PopulateHintList(triggers);
				}
			}
		}
		else
		{
			base.DoPopulateHintList(triggers);
		}
	}
	
	protected override void DoPopulateHintList(List<Transform> targets)
	{
		if(_delegateHints)
		{
			for(int i = 0; i < _aliasFrom.Length; i++)
			{
				RoomTrigger trig = _aliasFrom[i];
				if(trig != null)
				{
					trig.PopulateHintList(targets);
				}
			}
		}
		// The base call runs in both branches, so this trigger's own hint transform is added even
		// when delegating.
		base.DoPopulateHintList(targets);
	}

	private void GotFire(RoomTrigger trigger, bool fire)
	{
		if(fire)
		{
			if(_countAll)
			{
				for(int i = 0; i < _aliasFrom.Length; i++)
				{
					RoomTrigger t = _aliasFrom[i];
					// IsFired is also true for disabled sources, so they do not block firing. The
					// source that raised the event is skipped.
					if(t != null && t != trigger && t != null && !t.IsFired)
					{
						return;
					}
				}
			}
			Fire();
		}
		else
		{
			// Any single unfire unfires this trigger, whatever _countAll is.
			Unfire();
		}
	}
	
	protected override void OnDisableTrigger(bool fast)
	{
		for(int i = 0; i < _aliasFrom.Length; i++)
		{
			RoomTrigger t = _aliasFrom[i];
			if(t != null)
			{
				t.DisableTrigger(fast);
			}
		}
	}
	
	protected override void DoEnable(RoomObject owner)
	{
		// Sources are subscribed here and unsubscribed only in OnDestroy.
		for(int i = 0; i < _aliasFrom.Length; i++)
		{
			RoomTrigger t = _aliasFrom[i];
			if(t != null)
			{
				t.OnFireChanged += GotFire;
			}
		}
	}

	protected override void OnDestroy()
	{
		for(int i = 0; i < _aliasFrom.Length; i++)
		{
			RoomTrigger t = _aliasFrom[i];
			if(t != null)
			{
				t.OnFireChanged -= GotFire;
			}
		}
		base.OnDestroy();
	}
}
