/*
 * Fires this trigger once enough watched RoomActions have fired. The watched list comes from the
 * inspector or, on first activation with an empty list, from a RoomActionTag lookup by tag,
 * optionally limited to this room. While active, GotTag adds newly tagged actions. Each watched
 * action's OnFire puts it into currentlyFired, and the trigger fires when that count reaches
 * TargetCount. DoEnable must run before activation because it creates the delegate that activation
 * adds to each action and deactivation removes.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Action counter trigger")]
public class ActionCounterTrigger : RoomTrigger
{
	[SerializeField]
	private List<RoomAction> _actions = null;
	[SerializeField]
	private bool _targetAll = true;
	[SerializeField]
	private int _targetCount = 0;
	[SerializeField]
	private string _actionTag = null;
	[SerializeField]
	private bool _fireOnStart = true;
	[SerializeField]
	private bool _roomLocal = false;
	
	/// <summary>
	/// The single delegate instance that is added to and removed from every watched action's
	/// OnFire.
	/// </summary>
	private RoomAction.OnFireFunc onFireFunc;
	
	private List<RoomAction> currentlyFired = new List<RoomAction>();
	
	/// <summary>
	/// With _targetAll this is the live size of _actions, so it grows as GotTag adds actions.
	/// Otherwise it is the inspector value. For example, with 3 actions and _targetCount 2, the
	/// trigger fires on the second distinct action to fire.
	/// </summary>
	private int TargetCount
	{
		get
		{
			if(_targetAll)
			{
				return _actions.Count;
			}
			else
			{
				return _targetCount;
			}
		}
	}

	private void GotTag(RoomAction action, string tagName)
	{
		// Skips other tags and actions already watched, so no action is subscribed or counted
		// twice.
		if(tagName == _actionTag && !_actions.Contains(action))
		{
			if(_roomLocal && action.Room != Room)
			{
				return;
			}
			_actions.Add(action);
			action.OnFire += onFireFunc;
			// An action that had already fired when it was tagged counts at once. As on
			// activation, _fireOnStart decides whether that alone may fire the trigger.
			if(action.HasFired)
			{
				currentlyFired.Add(action);
				if(currentlyFired.Count >= TargetCount && _fireOnStart)
				{
					Fire();
				}
			}
		}
	}
	
	private void Setup()
	{
		if(!string.IsNullOrEmpty(_actionTag))
		{
			LevelRoom r = null;
			if(_roomLocal)
			{
				r = Room;
			}
			List<RoomAction> acts = RoomActionTag.GetActionsByTag(_actionTag, r);
			if(acts != null)
			{
				// With no inspector list, the lookup result becomes the list. Otherwise the tagged
				// actions are merged in without duplicates.
				if(_actions == null || _actions.Count == 0)
				{
					_actions = acts;
				}
				else
				{
					for(int i = acts.Count - 1; i >= 0; i--)
					{
						RoomAction act = acts[i];
						if(!_actions.Contains(act))
						{
							_actions.Add(act);
						}
					}
				}
			}
		}
		if(_targetAll && _actions != null)
		{
			_targetCount = _actions.Count;
		}
	}

	protected override void DoEnable(RoomObject owner)
	{
		base.DoEnable(owner);
		onFireFunc = OnActionFire;
	}

	protected override void DoActivate(LevelRoom room)
	{
		// Setup runs only when no actions are set, so a non-empty inspector list means the tag is
		// used only through GotTag.
		if(_actions == null || _actions.Count == 0)
		{
			Setup();
		}
		// Fired actions are recounted from scratch on each activation.
		currentlyFired.Clear();
		if(_actions != null)
		{
			for(int i = _actions.Count - 1; i >= 0; i--)
			{
				RoomAction act = _actions[i];
				act.OnFire += onFireFunc;
				if(act.HasFired)
				{
					currentlyFired.Add(act);
				}
			}
			// _fireOnStart gates only actions that were already fired at activation; OnActionFire
			// fires without checking it.
			if(currentlyFired.Count >= TargetCount && _fireOnStart)
			{
				Fire();
			}
		}
		RoomActionTag.TagAdded += GotTag;
	}
	
	protected override void DoDeactivate(LevelRoom room)
	{
		RoomActionTag.TagAdded -= GotTag;
		if(_actions != null)
		{
			for(int i = _actions.Count - 1; i >= 0; i--)
			{
				if(_actions[i] != null)
				{
					_actions[i].OnFire -= onFireFunc;
				}
			}
		}
		base.DoDeactivate (room);
	}
	
	private void OnActionFire(RoomAction action, bool fast)
	{
		// Counts each action once, even if it fires again.
		if(!currentlyFired.Contains(action))
		{
			currentlyFired.Add(action);
			if(currentlyFired.Count >= TargetCount)
			{
				Fire();
			}
		}
	}
	
	protected override void OnDestroy()
	{
		// Also unsubscribes here in case the object is destroyed while still active.
		RoomActionTag.TagAdded -= GotTag;
		base.OnDestroy();
	}
}
