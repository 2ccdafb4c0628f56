/*
 * Fires once a set number of spawned entities have died. At init it sums the target spawn counts
 * of valid spawners and subscribes to their spawn events. Each spawned entity is then tracked
 * until its death listener runs, which removes it, sends a hint at its position and counts toward
 * the target. Deactivation drops every tracked entity and resets the count.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Triggers/Entity deaths")]
public class EntityDeathTrigger : RoomTrigger
{	
	EntitySpawner[] GetAllSpawners(LevelRoom room)
	{
		// The room lookup runs only when no spawners were assigned, so an explicit list wins even
		// with _allInRoom set.
		if (_allInRoom) {
			if (_spawners == null || _spawners.Length == 0) {
				_spawners = room.GetComponentsInChildren<EntitySpawner>();
			}
		}
		
		// An empty array lets callers and OnDestroy loop without a null check on the array.
		if (_spawners == null) {
			_spawners = new EntitySpawner[0];
		}
		
		return _spawners;
	}

	protected override void DoInit()
	{
		LevelRoom room = Room;
		EntitySpawner[] spawners = GetAllSpawners(room);
		targetDeathCount = 0;

		for (int i = 0; i < spawners.Length; i++) {
			if (spawners[i] != null && spawners[i].ValidSpawner) {
				targetDeathCount += spawners[i].TargetSpawnCount;
				spawners[i].OnSpawnedEntity += GotNewEntity;
			}
		}
		
		// A positive _targetCount overrides the summed count; spawners of 3 and 2 give 5 unless
		// _targetCount is set to, say, 4.
		if (_targetCount > 0) {
			targetDeathCount = _targetCount;
		} else {
			// Set here so we can show the info in the editor
			_targetCount = targetDeathCount;
		}
	}
	
	protected override void OnDestroy()
	{
		if (_spawners != null) {
			for (int i = 0; i < _spawners.Length; i++) {
				if (_spawners[i] != null) {
					_spawners[i].OnSpawnedEntity -= GotNewEntity;
				}
			}
		}

		base.OnDestroy();
	}

	protected override void DoDeactivate(LevelRoom room)
	{
		base.DoDeactivate(room);
		
		currentDeathCount = 0;
		// The room's entities go with it, so none is followed past it.
		for (int i = 0; i < currentEnts.Count; i++) {
			currentEnts[i].LocalEvents.DeathListener -= EntityDied;
		}
		currentEnts.Clear();
	}
	
	protected override bool OverrideHintEvent()
	{
		return true;
	}
	
	protected override void DoPopulateHintList(List<Transform> targets)
	{
		for (int i = 0; i < currentEnts.Count; i++) {
			targets.Add(currentEnts[i].EffectTransform);
		}
	}

	void EntityDied(Entity ent)
	{
		currentEnts.Remove(ent);
		ent.LocalEvents.DeathListener -= EntityDied;
		
		SendHint(ent.WorldPosition);
		
		currentDeathCount++;
		
		// Uses >= so deaths past the target still fire.
		if (currentDeathCount >= targetDeathCount) {
			Fire();
		}
	}
	
	void GotNewEntity(Entity ent)
	{
		// Entities spawned after firing are not tracked, so they neither count nor appear in
		// hints.
		if (IsFired) {
			return;
		}
		
		currentEnts.Add(ent);
		ent.LocalEvents.DeathListener += EntityDied;
	}
	
	[SerializeField]
	EntitySpawner[] _spawners;
	
	[SerializeField]
	bool _allInRoom = true;
	
	[SerializeField]
	int _targetCount;
	
	int targetDeathCount;
	int currentDeathCount;
	
	List<Entity> currentEnts = new List<Entity>();
}
