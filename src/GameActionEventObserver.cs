/*
 * Runs the configured GameAction at this object's position when the event activates or fires
 * normally. Its power can be scaled by a float kept in the owner room object's state data.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Game action observer")]
public class GameActionEventObserver : RoomEventObserver
{
	[SerializeField]
	private GameAction _gameAction;
	[SerializeField]
	private string _powerMultiplier;
	[SerializeField]
	private RoomObject _owner;
	[SerializeField]
	private bool _triggererAsOwner = true;
	[SerializeField]
	private bool _spawnerAsOwner = true;
	[SerializeField]
	private float _power = 1f;
		
	private void DoAction()
	{
		Entity owner;
		// The triggerer wins when enabled; otherwise the owner's spawner is used, and failing that
		// there is no owner.
		if (this._triggererAsOwner)
		{
			owner = this.Triggerer;
		}
		else if (this._spawnerAsOwner && this._owner != null)
		{
			owner = this._owner.Spawner;
		}
		else
		{
			owner = null;
		}
		float multiplier = 1f;
		object obj;
		// The multiplier stays 1 unless the named state value exists and is a float; e.g. power 2
		// with a stored 1.5 gives 3.
		if (!string.IsNullOrEmpty(this._powerMultiplier) && this._owner != null && this._owner.GetStateData(this._powerMultiplier, out obj) && obj is float)
		{
			multiplier *= (float)obj;
		}
		GameAction.ActionData context = new GameAction.ActionData(base.transform.position, this._power * multiplier, null, owner);
		this._gameAction.Execute(context);
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoAction();
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoAction();
		}
	}
}
