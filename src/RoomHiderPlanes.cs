/*
 * Frames a room's bounds with four plane transforms, two beside it on X and two before and behind
 * it on Z. A static lookup keeps one instance per prefab. GetFromPrefab creates it on first use,
 * or again if the cached one was destroyed, and records the caller as Owner. Apply moves it under
 * a room and sizes the planes, while Free clears Owner and hides it. Because the instance is
 * shared, a later GetFromPrefab call takes over Owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomHiderPlanes : MonoBehaviour {
	[SerializeField]
	private Transform _planeX0;
	[SerializeField]
	private Transform _planeX1;
	[SerializeField]
	private Transform _planeY0;
	[SerializeField]
	private Transform _planeY1;
	[SerializeField]
	private float _xSize = 1;
	[SerializeField]
	private Vector2 _ySize = Vector2.one;

	private static Dictionary<RoomHiderPlanes, RoomHiderPlanes> prefabLookup = new Dictionary<RoomHiderPlanes, RoomHiderPlanes>();

	public void Apply(LevelRoom toRoom) {
		var b = toRoom.Bounds;

		var oldPos = transform.localPosition;
		transform.parent = toRoom.transform;
		transform.position = b.center;

		var localPos = transform.localPosition;
		// The local Y from before reparenting is kept, so the bounds centre sets only the
		// horizontal placement.
		localPos.y = oldPos.y;
		transform.localPosition = localPos;


		// Each X plane sits just outside the room: bounds width 10 with _xSize 1 gives offsets of
		// ±5.5, so each 1-wide plane spans from 5 to 6 on its side.
		var xOffset = Vector3.right * (b.size.x * 0.5f + _xSize * 0.5f);
		_planeX0.localPosition = -xOffset;
		_planeX0.localScale = new Vector3(_xSize, 1, b.size.z);
		_planeX1.localPosition = xOffset;
		_planeX1.localScale = _planeX0.localScale;

		var halfBoundSizeZ = b.size.z * 0.5f;
		_planeY0.localPosition = -Vector3.forward * (halfBoundSizeZ + _ySize.x * 0.5f);
		// Z planes are widened by both X plane widths to cover the corners, and _ySize.x and
		// _ySize.y set the near and far depths separately.
		_planeY0.localScale = new Vector3(b.size.x + _xSize*2, 1, _ySize.x);
		_planeY1.localPosition = Vector3.forward * (halfBoundSizeZ + _ySize.y*0.5f);
		_planeY1.localScale = new Vector3(b.size.x + _xSize*2, 1, _ySize.y);

		gameObject.SetActive(true);
	}

	public Object Owner { get; private set; }

	public void Free() {
		Owner = null;
		gameObject.SetActive(false);
	}

	public static RoomHiderPlanes GetFromPrefab(RoomHiderPlanes prefab, Object owner) {
		RoomHiderPlanes instance;
		// Unity's null comparison also catches an instance destroyed since it was cached, so a
		// fresh one replaces it.
		if (!prefabLookup.TryGetValue(prefab, out instance) || instance == null) {
			instance = GameObjectUtility.TransformInstantiate(prefab, null);
			prefabLookup[prefab] = instance;
		}
		instance.Owner = owner;

		return instance;
	}
}
