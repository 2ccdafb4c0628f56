using UnityEngine;

/**
 * \brief Singleton for object creation from room data.
 * 
 * The RoomObjectFactory stores a universal factory for room objects.
 * The Instance property allows retrievel of the universal factory.
 */
public class RoomObjectFactory : ComponentFactory<RoomObject> {
	private static RoomObjectFactory instance;

	protected override void InitObject(RoomObject obj, RoomObject prefab) {
		obj.transform.localScale = prefab.transform.localScale;
		obj.transform.localRotation = prefab.transform.localRotation;
	}

	protected override void DeactivateObject(RoomObject obj) {
		obj.DeactivateObject();
	}

	/**
	 * \brief Create an object from a reference.
	 * 
	 * Creates an object from a reference following all the guidelines of
	 * creating an object from a room.
	**/
	public RoomObject GetObject(RoomObject ent, Vector3 P) {
		// Probes half a unit above P when finding the room. An object outside any room gets no
		// parent.
		var room = LevelRoom.GetRoomForPosition(P + (Vector3.up*0.5f), null);
		Transform parent = (room != null) ? room.transform : null;

		var obj = GetObject(ent, parent, P);
		obj.ActivateObject();
		// The room is set before the check below, so Activate sees the object already assigned.
		obj.SetRoom(room, true);

		// Activate is called here only when there is no room or the room is inactive.
		if(room == null || !room.IsActive) {
			obj.Activate();
		}

		return obj;
	}
	
	/**
	 * \brief Retrieve the RoomObjectFactory singleton
	 */
	public static RoomObjectFactory Instance {
		get {
			if(instance == null) {
				instance = SystemRoot.FindOrMakeSystemObject<RoomObjectFactory>("RoomObjectFactory", true);
			}
			return instance;
		}
	}
}
