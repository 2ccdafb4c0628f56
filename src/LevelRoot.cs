/*
 * Tracks which child room holds the player and switches room activation as the player crosses
 * between rooms. It also exposes the level's data, save storage and child rooms. The player and
 * camera arrive through a spawn listener registered in Awake, and Update does nothing until then.
 * Rooms are looked up by GameObject name and created on demand under this transform, either from a
 * prefab or as an empty object. Both storage properties fall back to RealDataSaver.Dummy when the
 * level data has no SaveLink.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelRoot : MonoBehaviour {
	[SerializeField]
	private LevelData _levelData;
	public LevelData LevelData {
		get {
			if (_levelData == null) {
				// The scene search runs only while the cached reference is null, so later reads
				// skip FindObjectOfType.
				_levelData = FindObjectOfType<LevelData>();
			}
			return _levelData;
		}
	}

	public IDataSaver LevelStorage {
		get {
			var level = this.LevelData;
			return level.SaveLink != null ? level.SaveLink.LevelStorage : RealDataSaver.Dummy;
		}
	}

	public IDataSaver WorldStorage {
		get {
			var level = this.LevelData;
			return level.SaveLink != null ? level.SaveLink.WorldStorage : RealDataSaver.Dummy;
		}
	}

	public List<LevelRoom> AllRooms() {
		var ret = new List<LevelRoom>();
		// Only direct children are checked, walked from last to first, so the list comes back in
		// reverse sibling order.
		for (int i = transform.childCount - 1; i >= 0; i--) {
			var r = transform.GetChild(i).GetComponent<LevelRoom>();
			if (r != null) {
				ret.Add(r);
			}
		}
		return ret;
	}

	public LevelRoom GetRoom(string room, LevelRoom prefab = null) {
		// Passing true includes inactive rooms at any depth, so a disabled room with the matching
		// name is still reused; if names repeat, the first found wins.
		var existingRooms = GetComponentsInChildren<LevelRoom>(true);
		for (int i = 0; i < existingRooms.Length; i++) {
			if (existingRooms[i].name == room) {
				return existingRooms[i];
			}
		}

		GameObject newRoom;
		if (prefab == null) {
			newRoom = new GameObject(room);
		} else {
			var instance = Object.Instantiate(prefab);
			newRoom = instance.gameObject;
			newRoom.name = room;
		}
		// Reparenting and then resetting the local transform puts the new room exactly at this
		// root's origin, unscaled and unrotated.
		newRoom.transform.parent = transform;
		newRoom.transform.localPosition = Vector3.zero;
		newRoom.transform.localScale = Vector3.one;
		newRoom.transform.localRotation = Quaternion.identity;
		
		if (prefab == null) {
			return newRoom.AddComponent<LevelRoom>();
		} else {
			// The prefab is itself a LevelRoom, so the clone's root already carries the component.
			return newRoom.GetComponent<LevelRoom>();
		}
	}

	private Entity player;
	private GameObject playerCamera;
	private LevelRoom currentRoom;

	public LevelRoom CurrentRoom {
		get { return currentRoom; }
	}

	private void Awake() {
		PlayerSpawner.RegisterSpawnListener(GotPlayer);
	}

	private void GotPlayer(Entity player, GameObject camera, PlayerController cont) {
		this.player = player;
		this.playerCamera = camera;
	}

	/// <summary>
	/// Follows the player from room to room: the room the player walks into activates, then the
	/// one left behind finishes its deactivation.
	/// </summary>
	private void Update() {
		if (player == null) {
			return;
		}
		// A null result, meaning no room found for the position, leaves the current room
		// unchanged.
		var room = LevelRoom.GetRoomForPosition(player.WorldTracePosition, currentRoom);
		if (room == null || room == currentRoom) {
			return;
		}
		// The old room deactivates before the new one activates, and its DeactivateDone runs only
		// after the cameras and the room-change event have seen the new room.
		var from = currentRoom;
		currentRoom = room;
		if (from != null) {
			from.Deactivate();
		}
		room.Activate();
		if (playerCamera != null) {
			var behaviours = playerCamera.GetComponentsInChildren<CameraBehaviour>();
			for (int i = 0; i < behaviours.Length; i++) {
				behaviours[i].SetRoom(room);
			}
		}
		player.LocalEvents.SendRoomChange(player, room, from, new EntityEventsOwner.RoomEventData());
		if (from != null) {
			from.DeactivateDone();
		}
	}
}
