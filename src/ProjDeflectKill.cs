/*
 * Answers every deflection with one configured result, which defaults to ForceKill.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Projectiles/Modes/Proj deflect kill")]
public class ProjDeflectKill : ProjDeflectEvent {
	[SerializeField] Projectile.DeflectResult _mode = Projectile.DeflectResult.ForceKill;

	public override Projectile.DeflectResult GotDeflected (Projectile deflector)
	{
		return _mode;
	}
}
