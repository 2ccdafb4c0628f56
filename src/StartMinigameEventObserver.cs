/*
 * Starts the configured minigame when the event activates or fires normally, and passes the saver
 * along. The game starts at the world position of the entity named _fallbackEnt if that lookup
 * finds one, otherwise at this object's position.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Start minigame observer")]
public class StartMinigameEventObserver : RoomEventObserver
{
	[SerializeField]
	private MinigameData _game;
	[SerializeField]
	private string _fallbackEnt;
	[SerializeField]
	private SaverOwner _saver;
		
	private void DoStart()
	{
		Entity entityByName = EntityTag.GetEntityByName(this._fallbackEnt);
		Vector3 vector = base.transform.position;
		if (entityByName != null)
		{
			vector = entityByName.WorldPosition;
		}
		MinigameController.StartGame(this._game, vector, this._saver);
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoStart();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoStart();
		}
	}
}
