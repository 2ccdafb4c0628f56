using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the camera at its look vector from the followed point, facing along it. The followed
/// point is the target, drawn toward a second target by its mu (0 keeps the target, 1 sits on the
/// second), kept where the other camera behaviours allow in the current room. The base vectors are
/// the serialized ones; SetVectors changes the ones in use. Followers are found by their tag. A
/// follower with no target takes the player that the spawner puts in along with this camera.
/// </summary>
public class FollowTransform : CameraBehaviour
{
	[SerializeField]
	private string _followerTag;
	[SerializeField]
	private Transform _target;
	[SerializeField]
	private Vector3 _look = new Vector3(0f, -10f, 7f);
	[SerializeField]
	private Vector3 _upEuler = Vector3.zero;

	private static List<FollowTransform> followers = new List<FollowTransform>();

	private Vector3 look;
	private Vector3 upEuler;
	private Transform secondTarget;
	private float secondMu;
	private LevelRoom room;

	/// <summary>
	/// The follower with the tag, or null. With onlyActive, one that is not active and enabled is
	/// not found.
	/// </summary>
	public static FollowTransform GetFollower(string tag, bool onlyActive)
	{
		for (int i = followers.Count - 1; i >= 0; i--)
		{
			FollowTransform f = followers[i];
			if (f != null && f._followerTag == tag && (!onlyActive || f.isActiveAndEnabled))
				return f;
		}
		return null;
	}

	private void Awake()
	{
		look = _look;
		upEuler = _upEuler;
		followers.Add(this);
		if (_target == null)
			PlayerSpawner.RegisterSpawnListener(OnPlayerSpawned);
	}

	private void OnPlayerSpawned(Entity player, GameObject camera, PlayerController cont)
	{
		if (this != null && _target == null && camera == transform.root.gameObject)
			_target = player.transform;
	}

	private void OnDestroy()
	{
		followers.Remove(this);
	}

	private Vector3 FollowPoint
	{
		get
		{
			Vector3 p = _target.position;
			if (secondTarget != null)
				p = Vector3.Lerp(p, secondTarget.position, secondMu);
			return p;
		}
	}

	public void GetBaseVectors(out Vector3 pos, out Vector3 look, out Vector3 upEuler)
	{
		pos = _target != null ? _target.position : transform.position + this.look;
		look = _look;
		upEuler = _upEuler;
	}

	public void SetVectors(Vector3 look, Vector3 upEuler)
	{
		this.look = look;
		this.upEuler = upEuler;
	}

	public void SetSecondTarget(Transform target, float mu)
	{
		secondTarget = target;
		secondMu = mu;
	}

	public void SetSecondTargetMu(float mu)
	{
		secondMu = mu;
	}

	public Transform GetSecondTarget()
	{
		return secondTarget;
	}

	public override void SetRoom(LevelRoom room)
	{
		this.room = room;
	}

	public override void DoLateUpdate()
	{
		if (_target == null)
			return;
		Vector3 p = FollowPoint;
		CameraBehaviour[] others = GetComponents<CameraBehaviour>();
		for (int i = 0; i < others.Length; i++)
		{
			if (others[i] != this)
				p = others[i].GetConstrainedPos(room, p);
		}
		transform.position = p - look;
		transform.rotation = Quaternion.LookRotation(look, Quaternion.Euler(upEuler) * Vector3.up);
	}
}
