/*
 * Launches a projectile from an offset point on this object, along its forward axis, when the
 * event activates or fires normally. The spawn effect, the hit data and the projectile all use the
 * same position and direction.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Spawn projectile observer")]
public class SpawnProjectileEventObserver : RoomEventObserver
{
	[SerializeField]
	private Vector3 _spawnOffset = Vector3.zero;
	[SerializeField]
	private Projectile _projectile;
	[SerializeField]
	private LayerMask _traceLayer;
	[SerializeField]
	private BaseQuickEffect _spawnEffect;
	[SerializeField]
	private HitData.BaseDamage _damage;
	[SerializeField]
	private float _power = 1f;
	[SerializeField]
	private string _attackSrcTag = "proj";
		
	private void GetSpawnVectors(out Vector3 pos, out Vector3 dir)
	{
		// The offset is in local space, so it turns and scales with the object; e.g. (0,0,1) on an
		// unscaled object facing +X spawns one unit along +X.
		pos = base.transform.TransformPoint(this._spawnOffset);
		dir = base.transform.forward;
	}
		
	private void DoSpawn()
	{
		Vector3 b;
		Vector3 b2;
		this.GetSpawnVectors(out b, out b2);
		EffectFactory.Instance.PlayQuickEffect(this._spawnEffect, b, b2, null);
		HitData context = new HitData(b, b2, null, this._damage);
		// The projectile takes the _attackSrcTag source tag only if the hit data has none set yet.
		context.SetSrcTagIfEmpty(this._attackSrcTag);
		Projectile.ProjectileData projectileData = new Projectile.ProjectileData(context, this._traceLayer.value, b2, null, this._power, null);
		ProjectileFactory.Instance.GetProjectile(this._projectile, null, b, projectileData);
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoSpawn();
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoSpawn();
		}
	}
}
