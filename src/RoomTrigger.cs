/*
 * Base for room triggers. Fire and Unfire set the fired state, call the subclass hooks, notify
 * each target RoomAction and raise OnFireChanged. Registered inhibitors can veto either change. A
 * Fire or Unfire requested while the opposite call is still running is deferred by flags and
 * replayed when that call finishes. DisableTrigger counts down from the number of targets
 * registered in Awake and then disables the trigger for good, and room deactivation resets a fired
 * trigger without raising OnFireChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RoomTrigger : RoomObjectComponent
{
	[SerializeField]
	private RoomAction[] _targets = null;
	[SerializeField]
	private bool _prioTrigger = false;
	[SerializeField]
	private bool _hintFired = true;
	[SerializeField]
	private Transform _hintRoot = null;

	private List<IRoomTriggerInhibitor> inhibitors = new List<IRoomTriggerInhibitor>();
	/// <summary>
	/// One per non-null target registered in Awake and zero for prio triggers, so a prio trigger
	/// disables on its first DisableTrigger call.
	/// </summary>
	private int disableCount = 0;
	private bool isFired = false;
	private bool disabled = false;
	private Entity triggerer = null;
	/// <summary>
	/// These are false only while Fire or Unfire is running, which lets re-entrant calls be
	/// detected.
	/// </summary>
	private bool fireDone = true;
	private bool unfireDone = true;
	private bool unfireAfterFire = false;
	private bool fireAfterUnfire = false;
	
	public delegate void BoolEventFunc(RoomTrigger trigger, bool value);
	public delegate void TriggerEventFunc(RoomTrigger trigger);
	public delegate void VectorEventFunc(RoomTrigger trigger, Vector3 pos);
	
	public event BoolEventFunc OnFireChanged = null;
	public event BoolEventFunc OnDisabled = null;
	public event TriggerEventFunc OnWasReset = null;
	public event VectorEventFunc OnSendHint = null;
	
	protected virtual void Awake()
	{
		// Prio triggers do not register with their targets; Fire fires them directly and calls
		// SendDisables instead.
		if(!_prioTrigger)
		{
			for(int i = 0; i < _targets.Length; i++)
			{
				if(_targets[i] != null)
				{
					++disableCount;
					_targets[i].RegisterTrigger(this);
				}
			}
		}
	}
	
	protected virtual void OnDestroy()
	{
		for(int i = 0; i < _targets.Length; i++)
		{
			if(_targets[i] != null)
			{
				_targets[i].DeregisterTrigger(this);
			}
		}
		inhibitors.Clear();
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		// Reset path: SendUnfire(false) notifies the targets only, skipping OnUnfire and
		// OnFireChanged, and OnReset and OnWasReset follow.
		if(!disabled && isFired)
		{
			isFired = false;
			SendUnfire(false);
			OnReset();
			if(OnWasReset != null)
			{
				OnWasReset(this);
			}
		}
		triggerer = null;
	}
	
	/// <summary>
	/// A disabled trigger counts as fired.
	/// </summary>
	public bool IsFired {  get { return isFired || disabled; } }
	public bool IsDisabled { get { return disabled; } }
	
	protected virtual void OnReset()
	{
		
	}
	
	protected virtual void OnFire()
	{
		
	}
	
	protected virtual void OnUnfire()
	{
		
	}
	
	protected virtual void OnDisableTrigger(bool fast)
	{
		
	}

	protected virtual void DoPopulateHintList(List<Transform> targets)
	{
		if(_hintRoot != null)
		{
			targets.Add(_hintRoot);
		}
		else
		{
			targets.Add(transform);
		}
	}
	
	protected virtual void DoPopulateHintList(List<RoomTrigger> triggers)
	{
		triggers.Add(this);
	}
	
	protected virtual bool OverrideHintEvent()
	{
		return false;
	}
	
	private void SendUnfire(bool withEvents)
	{
		if(withEvents)
		{
			OnUnfire();
		}
		for(int i = 0; i < _targets.Length; i++)
		{
			if(_targets[i] != null)
			{
				_targets[i].SignalUnfire(this);
			}
		}
		if(withEvents && OnFireChanged != null)
		{
			OnFireChanged(this, false);
		}
	}
	
	private bool CheckInhibit(bool fire)
	{
		if(inhibitors.Count == 0)
		{
			return false;
		}
		if(fire)
		{
			for(int i = 0; i < inhibitors.Count; i++)
			{
				if(inhibitors[i].CheckInhibitFire(this))
				{
					return true;
				}
			}
		}
		else
		{
			for(int i = 0; i < inhibitors.Count; i++)
			{
				if(inhibitors[i].CheckInhibitUnfire(this))
				{
					return true;
				}
			}
		}
		return false;
	}
	
	protected void SendHint(Vector3 pos)
	{
		if(OnSendHint != null)
		{
			OnSendHint(this, pos);
		}
	}
	
	public void RegisterInhibitor(IRoomTriggerInhibitor ih)
	{
		if(!inhibitors.Contains(ih))
		{
			inhibitors.Add(ih);
		}
	}
	
	public void DeregisterInhibitor(IRoomTriggerInhibitor ih)
	{
		inhibitors.Remove(ih);
	}
	
	public bool CanFire { get { return !CheckInhibit(true); } }
	
	public void Fire()
	{
		if(disabled || isFired)
		{
			return;
		}
		if(CheckInhibit(true))
		{
			return;
		}
		// Called during an Unfire, for example from a listener, so the fire is replayed once that
		// Unfire completes.
		if(!unfireDone)
		{
			fireAfterUnfire = true;
			return;
		}
		isFired = true;
		fireDone = false;
		OnFire();
		for(int i = 0; i < _targets.Length; i++)
		{
			if(_targets[i] != null)
			{
				if(_prioTrigger)
				{
					_targets[i].Fire(false);
					_targets[i].SendDisables(true);
				}
				else
				{
					_targets[i].SignalFire(this);
				}
			}
		}
		
		if(OnFireChanged != null)
		{
			OnFireChanged(this, true);
		}
		fireDone = true;
		// An Unfire requested during this Fire runs now, after every target and listener has seen
		// the fire.
		if(unfireAfterFire)
		{
			unfireAfterFire = false;
			Unfire();
		}
	}
	
	public bool CanUnfire { get { return !CheckInhibit(false); } }
	
	public void Unfire()
	{
		if(disabled || !isFired)
		{
			return;
		}
		if(CheckInhibit(false))
		{
			return;
		}
		// Called during a Fire, so the unfire is deferred until that Fire ends.
		if(!fireDone)
		{
			unfireAfterFire = true;
			return;
		}
		unfireDone = false;
		isFired = false;
		SendUnfire(true);
		unfireDone = true;
		if(fireAfterUnfire)
		{
			fireAfterUnfire = false;
			Fire();
		}
	}
	
	public void DisableTrigger(bool fast)
	{
		// With 2 targets, the first call leaves 1 and returns, and the second disables. Later
		// calls go negative and repeat the disable steps.
		--disableCount;
		if(disableCount > 0)
		{
			return;
		}
		disabled = true;
		OnDisableTrigger(fast);
		if(!fast && !OverrideHintEvent())
		{
			SendHint(transform.position);
		}
		if(OnDisabled != null)
		{
			OnDisabled(this, fast);
		}
	}
	
	public void PopulateHintList(List<Transform> targets)
	{
		// Hint transforms are added unless the trigger has fired with _hintFired off; the trigger
		// list below takes only unfired triggers.
		if(!isFired || _hintFired)
		{
			DoPopulateHintList(targets);
		}
	}
	
	public void PopulateHintList(List<RoomTrigger> triggers)
	{
		if(!isFired)
		{
			DoPopulateHintList(triggers);
		}
	}
	
	/// <summary>
	/// Falls back to the owner's Spawner when no triggerer was set.
	/// </summary>
	public Entity Triggerer { get { return triggerer ?? (owner != null ? owner.Spawner : null); } }
	
	public void SetTriggerer(Entity ent)
	{
		// Passing null never clears an existing triggerer; only DoDeactivate does.
		if(triggerer != null && ent == null)
		{
			return;
		}
		triggerer = ent;
	}
}
