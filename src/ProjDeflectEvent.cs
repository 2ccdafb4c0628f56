/*
 * Base for projectile parts that choose the result of being deflected.
 */
using UnityEngine;

public abstract class ProjDeflectEvent : ProjectileComponent {
	public abstract Projectile.DeflectResult GotDeflected(Projectile deflector);
}
