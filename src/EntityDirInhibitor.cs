/*
 * Inhibits a trigger depending on which way its triggering entity faces, compared against a set
 * direction within a cone.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Inhibitors/Entity Dir Inhibitor")]
public class EntityDirInhibitor : RoomTriggerInhibitor
{
	protected override void Awake()
	{
		base.Awake();
		// The cosine of half the cone angle is the dot-product threshold; the default 45 degrees
		// gives cos 22.5°, about 0.924.
		cosAng = Mathf.Cos(_angle * 0.5f * Mathf.Deg2Rad);
	}

	bool AngleMatch(Vector3 dir)
	{
		Vector3 target = _dir;
		
		if (_local) {
			target = transform.TransformDirection(target);
		}
		
		float cos = Vector3.Dot(dir, target);
		
		if (_absAng) {
			// With _absAng, facing the opposite way also matches.
			cos = Mathf.Abs(cos);
		}
		
		return cos > cosAng;
	}
	
	protected override bool DoInhibitFire(RoomTrigger trigger)
	{
		Entity ent = trigger.Triggerer;
		
		if (ent != null) {
			// With _invert on by default, firing is inhibited when the entity does not face the
			// direction; a missing triggerer never inhibits.
			return AngleMatch(ent.ForwardVector) ^ _invert;
		}
		return false;
	}

	[SerializeField]
	Vector3 _dir = Vector3.forward;
	
	[SerializeField]
	bool _local = true;
	
	[SerializeField]
	float _angle = 45f;
	
	[SerializeField]
	bool _absAng;
	
	[SerializeField]
	bool _invert = true;

	float cosAng;
}
