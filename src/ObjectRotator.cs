/*
 * Rotates from the local rotation captured in Awake by speed × elapsed seconds degrees around each
 * axis. For example, speed 90 after 2 s gives 180°. Each axis rotation is multiplied on the left
 * in array order, so later axes apply on top of earlier ones. Disabling resets the elapsed time,
 * so re-enabling starts again from the captured rotation.
 */
using UnityEngine;

public class ObjectRotator : UpdateBehaviour, IUpdatable
{
	[System.Serializable]
	public class AxisData
	{
		public float speed;
		public Vector3 axis = Vector3.up;
	};

	[SerializeField]
	private AxisData[] _axes;

	private Quaternion startRot;
	private float timer;

	void IUpdatable.UpdateObject()
	{
		timer += Time.deltaTime;
		Quaternion rot = startRot;
		for (int i = 0; i < _axes.Length; i++)
		{
			rot = Quaternion.AngleAxis(_axes[i].speed * timer, _axes[i].axis) * rot;
		}
		transform.localRotation = rot;
	}

	private void Awake()
	{
		startRot = transform.localRotation;
	}
	protected override void OnDisable()
	{
		timer = 0f;
		base.OnDisable();
	}
}
