/*
 * On activation or a non-fast fire, runs one damage trace from this object's position along its
 * forward axis. The trace uses the configured damage, layer mask, trace mode and size, with _owner
 * passed as the owner. Deactivation and fast fires do nothing.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Damage trace observer")]
public class DamageTraceEventObserver : RoomEventObserver
{
// Member Fields

	[SerializeField] Component _owner;
	[SerializeField] HitData.BaseDamage _damage;
	[SerializeField] DamageTracer.Mode _mode = DamageTracer.Mode.Sphere;
	[SerializeField] LayerMask _layer = new LayerMask();
	[SerializeField] float _size = 0.5F;

// Private Methods

	private void DoFire()
	{
		DamageTracer.TraceForDamage(transform.position, transform.forward, _damage, _layer, _mode, _size, _owner);
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate) { if (activate) DoFire(); }
	protected override void OnFire(bool fast) { if (!fast) DoFire(); }
}
