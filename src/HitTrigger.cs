/*
 * Fires when its hittable object has taken enough damage. On enable it finds or adds a
 * RoomHittable on the target object and registers as its hit listener. Each qualifying hit
 * subtracts the matching damage from a hit point pool, and when the pool reaches zero the trigger
 * fires with the attacker as triggerer. Activation, firing, unfiring and disabling each refill the
 * pool and decide whether further hits count.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Triggers/Hit trigger")]
public class HitTrigger : RoomTrigger, HittableObjectData.IHitListener
{	
	protected override void DoActivate(LevelRoom room)
	{
		base.DoActivate(room);
		
		// Activating an already fired trigger keeps hits ignored; otherwise they count again.
		DisableHittable(IsFired);
	}
	
	protected override void DoEnable(RoomObject owner)
	{
		GameObject hitGo = _hittableTgt != null ? _hittableTgt : gameObject;
		
		RoomHittable h = hitGo.GetComponent<RoomHittable>();
		
		if (h == null) {
			h = owner.AddRoomObjectComponent<RoomHittable>(hitGo.transform);
		}
		
		h.RegisterListener(this);
		hittable = h;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		if (hittable != null) {
			hittable.RegisterListener(this);
		}
	}

	protected override void OnDisable()
	{
		if (hittable != null) {
			hittable.UnregisterListener(this);
		}
		base.OnDisable();
	}
	
	public int Priority {
		get {
			return _hitPrio;
		}
	}

	public bool HandleHit(ref HitData hitData, ref HitResult result)
	{
		if (!disableHit) {
			// An empty attacker name accepts any attacker.
			if (string.IsNullOrEmpty(_attackerName) || hitData.Attacker.name == _attackerName) {
				HitData.DamageInstance.Data[] datas = hitData.GetDamageData();
				
				float largestDmg = 0f;
				float totalDmg = 0f;
				// With _invertDamage, any matching type returns true at once; a hit with no
				// matching type subtracts nothing but still passes the check when _minDamage is at
				// most zero, so it fires when hp is already at or below zero, as with the default
				// _hitPoints of 0.
				bool doApply = _invertDamage;
				
				for (int i = 0; i < datas.Length; i++) {
					// A null or empty type list matches every damage type.
					if (_damageTypes == null || _damageTypes.Count == 0 || _damageTypes.Contains(datas[i].type)) {
						if (_invertDamage) {
							return true;
						}
						
						largestDmg = Mathf.Max(largestDmg, datas[i].damage);
						totalDmg += datas[i].damage;
						doApply = true;
					}
				}
				
				// The minimum is checked against the largest single instance, but the sum is
				// subtracted: instances of 3 and 2 with _minDamage 3 take 5 hp, while _minDamage 4
				// takes none.
				if (doApply && largestDmg >= _minDamage) {
					currHp -= totalDmg;
					
					if (currHp <= 0f) {
						Entity ent = hitData.Attacker as Entity;
						
						SendFire(ent);
						result = new HitResult(HitResult.ResultMode.Normal, false, hitData);
						
						// The hit result is set to Normal and the configured return value goes
						// back to the hittable; hits that do not fire return true.
						return _hitReturnValue;
					}
				}
			}
		}
		
		return true;
	}
	
	void SendFire(Entity ent)
	{
		SetTriggerer(ent);
		if (_resetOnHit) {
			Unfire();
		}
		
		Fire();
	}
	
	void DisableHittable(bool disable)
	{
		// Every call refills the pool to full hit points.
		currHp = _hitPoints;
		disableHit = disable;
	}
	
	protected override void OnFire()
	{
		DisableHittable(_disableHitOnFire);
	}
	
	protected override void OnUnfire()
	{
		DisableHittable(false);
	}

	protected override void OnDisableTrigger(bool fast)
	{
		DisableHittable(true);
	}	

	[SerializeField]
	int _hitPrio;
	
	[SerializeField]
	List<DamageType> _damageTypes;
	
	[SerializeField]
	bool _invertDamage;
	
	[SerializeField]
	float _minDamage;
	
	[SerializeField]
	string _attackerName;
	
	[SerializeField]
	bool _resetOnHit;
	
	[SerializeField]
	bool _hitReturnValue = true;
	
	[SerializeField]
	bool _disableHitOnFire = true;
	
	[SerializeField]
	float _hitPoints;
	
	[SerializeField]
	GameObject _hittableTgt;
	
	bool disableHit;
	
	float currHp;
	RoomHittable hittable;
}
