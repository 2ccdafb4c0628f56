/*
 * Deals damage to whatever overlaps a box at the object's position when SendDamage is called, and
 * fires the trigger if at least one hit landed. Hits are reported through the GotHit callback,
 * which sets a flag that SendDamage reads after handling all colliders.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Triggers/Damage trigger")]
public class DamageTrigger : RoomTrigger
{
	public enum TraceMode
	{
		Box, 
	}
	
	void GotHit(HitData inData, HitResult result, Hittable target)
	{
		gotHit = true;
	}
	
	void SendFire()
	{
		// With reset on fire, each successful damage pass produces an unfire followed by a fire
		// rather than a single fire.
		if (_resetOnFire) {
			Unfire();
		}
		
		Fire();
	}
	
	public bool SendDamage()
	{
		List<BC_Collider> range = null;
		
		if (_traceMode == TraceMode.Box) {
			range = PhysicsUtility.OverlapBox(transform.position, _traceSize, (int)_traceLayer, true);
		}
		
		if (range != null) {
			List<AttackUtility.HitInput> colliders = AttackUtility.ConvertInput(range, transform.position, transform.forward);
			HitData data = new HitData(transform.position, transform.forward, owner, _damage);
			// The flag is cleared before hits are handled, so only GotHit calls made during this
			// pass can set it.
			gotHit = false;
			AttackUtility.HandleHits(colliders, owner, data, GotHit);
			
			if (gotHit) {
				SendFire();
				
				// The optional hittable is told about the hit only when something was actually
				// struck, and only after the trigger has fired.
				if (_delegateOnHit != null) {
					_delegateOnHit.HandleHit(data);
				}
			}
		}
		
		return gotHit;
	}
	
	[SerializeField]
	bool _resetOnFire;
	
	[SerializeField]
	TraceMode _traceMode;
	
	[SerializeField]
	Vector3 _traceSize = Vector3.one;
	
	[SerializeField]
	LayerMask _traceLayer;
	
	[SerializeField]
	HitData.BaseDamage _damage;
	
	[SerializeField]
	RoomHittable _delegateOnHit;
	
	bool gotHit;
}
