/*
 * Reports to StatsSystem how long its entity spends in each room and where it dies. Activation
 * subscribes to the entity's room-change and death events and records the starting room. roomTimer
 * adds up frame time while the component updates. A room change, death, deactivation or destroy
 * sends the elapsed time under the room being left and restarts the timer. When no stats uplink is
 * active, the component disables itself and sends nothing.
 */
using UnityEngine;
using SerializeUtils;

public class EntityStatsCounter : EntityComponent, IUpdatable
{
	[SerializeField]
	private UpdatableLayer _pauseLayer;

	[SerializeField]
	private bool	_logRooms  = true;
	
	[SerializeField]
	private bool	_logDeaths = true;
	
	[SerializeField]
	private bool    _hardDeaths = true;
	
	[SerializeField]
	private string  _deathTag = "Player";

	private float roomTimer;
	private LevelRoom lastRoom;
	private Killable killable;

	private bool dontUpdate;

	void IUpdatable.UpdateObject()
	{
		// DoActivate sets dontUpdate when stats are off; the component then switches off on this
		// update, although this frame's time is still added.
		if(dontUpdate)
		{
			enabled = false;
		}

		roomTimer += Time.deltaTime;
	}
	
	protected override void DoActivate()
	{
		if(!StatsSystem.IsActive())
		{
			enabled = false;
			dontUpdate = true;
			return;
		}

		// With hard deaths on, Killable is looked up once and cached so EntityDied can ignore
		// death events while hit points remain.
		if(_hardDeaths && killable == null)
		{
			killable = owner.GetEntityComponent<Killable>();
		}

		roomTimer = 0;
		owner.LocalEvents.RoomChangeListener += ChangedRoom;
		owner.LocalEvents.DeathListener += EntityDied;

		// Seeds the room so that time spent before the first room change still counts.
		lastRoom = LevelRoom.GetRoomForPosition(owner.WorldTracePosition, null);
	}
	
	protected override void DoDeactivate()
	{
		owner.LocalEvents.RoomChangeListener -= ChangedRoom;
		owner.LocalEvents.DeathListener -= EntityDied;

		if(!StatsSystem.IsActive()) return;

		SendRoomTime(lastRoom);
	}
	
	private void OnDestroy()
	{
		if(!StatsSystem.IsActive()) return;

		SendRoomTime(lastRoom);
	}

	private static string GetRoomPath(LevelRoom room)
	{
		return Application.loadedLevelName + "_" + room.RoomName;
	}
	
	private void SendRoomTime(LevelRoom room)
	{
		if(!_logRooms) return;

		// A null room falls back to lastRoom, then to a fresh lookup at the entity's position,
		// which is also cached. If no room is found, the timer keeps running and nothing is sent.
		if(room == null)
		{
			room = lastRoom;
			
			if(room == null)
			{
				lastRoom = room = LevelRoom.GetRoomForPosition(owner.WorldTracePosition, null);
				if(room == null)
				{
					return;
				}
			}
		}

		// Rounds to whole seconds: 0.4 s gives 0 and is dropped by the reset below, while 1.6 s
		// sends 2.
		int time = Mathf.RoundToInt(roomTimer);

		roomTimer = 0f;
		
		if(time > 0)
		{
			StatsSystem.PushInt("RoomTime_" + GetRoomPath(room), time);
		}
	}
	
	private void SendDeathEvent(LevelRoom room)
	{
		if(room == null)
		{
			room = LevelRoom.GetRoomForPosition(owner.WorldTracePosition, null);
			if(room == null)
			{
				return;
			}
		}
		
		StatsSystem.PushString("Death_" + _deathTag, GetRoomPath(room));
	}
	
	private void ChangedRoom(Entity ent, LevelRoom to, LevelRoom from, EntityEventsOwner.RoomEventData data)
	{
		SendRoomTime(from);
		lastRoom = to;
	}
	
	private void EntityDied(Entity ent)
	{
		if(!_logDeaths) return;

		if(_hardDeaths && killable != null && killable.CurrentHp > 0f)
		{
			return;
		}

		SendRoomTime(lastRoom);
		SendDeathEvent(lastRoom);

		// Cleared so that a later flush finds the room again from the entity's position instead of
		// reusing the room it died in.
		lastRoom = null;
	}
	
	protected override UpdatableLayer GetUpdatableLayer ()
	{
		return _pauseLayer;
	}
}
