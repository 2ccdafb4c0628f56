/*
 * Makes the object pushable and fires when pushed. CanBePushed filters by push mode, optionally by
 * direction within a cone, and by whether the pusher is an entity, recording that entity as
 * triggerer; HandlePush then fires if the trigger can fire.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Push Trigger")]
public class PushTrigger : RoomTrigger, IPushable
{
	protected override void Awake()
	{
		base.Awake();
		
		Pushable.MakePushable(gameObject, this);
		
		// Half-angle cosine threshold; the default _dirAng of 0 gives 1, so with the direction
		// check on only an exactly aligned push passes.
		realAng = Mathf.Cos(_dirAng * 0.5f * Mathf.Deg2Rad);
	}
	
	public Component PushTarget {
		get {
			return this;
		}
	}

	public bool CanBePushed(Pushable.PushData data) {
		if (!_enableFloat && data.mode == Pushable.PushMode.Float) {
			return false;
		}
		if (!_enablePush && data.mode == Pushable.PushMode.Normal) {
			return false;
		}
		
		if (_checkDir) {
			Vector3 target = _dir;
			
			if (_localDir) {
				target = transform.TransformDirection(target);
			}
			
			float val = Vector3.Dot(target, data.dir);
			
			if (_absDir) {
				// With _absDir, pushes along the opposite direction pass too.
				val = Mathf.Abs(val);
			}
			
			if (val < realAng) {
				return false;
			}
		}
		
		if (_entitiesOnly) {
			Entity ent = data.pusher.GetComponent<Entity>();
			
			if (ent == null) {
				return false;
			}
			
			SetTriggerer(ent);
		}
		
		return CanFire;
	}
	
	public bool HandlePush(Pushable.PushData data)
	{
		if (CanFire) {
			// The pusher's Entity is looked up again here and may be null when _entitiesOnly is
			// off.
			SetTriggerer(data.pusher.GetComponent<Entity>());
			Fire();
			return true;
		}
		
		return false;
	}

	[SerializeField]
	bool _enablePush = true;

	[SerializeField]
	bool _enableFloat;
	
	[SerializeField]
	bool _entitiesOnly = true;
	
	[SerializeField]
	Vector3 _dir = Vector3.forward;
	
	[SerializeField]
	bool _localDir = true;
	
	[SerializeField]
	bool _checkDir;
	
	[SerializeField]
	float _dirAng;
	
	[SerializeField]
	bool _absDir;

	float realAng;
}
