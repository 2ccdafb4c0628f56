/*
 * Plays a quick effect on each hit, oriented by the hit normal. It appears at this object's
 * position, or at the hit point when _fromCenter is off.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Hittables/Room hit effect" )]
public class RoomHitEffectable : RoomHitListener {
	[SerializeField] private BaseQuickEffect _effect = null;
	[SerializeField] private bool _fromCenter = true;

	public override bool HandleHit( ref HitData data, ref HitResult inResult ) {
		BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
		effectData.pos =  _fromCenter ? transform.position : data.Point;
		effectData.normal = data.Normal;
		EffectFactory.Instance.PlayQuickEffect( _effect, effectData );
		return true;
	}
}
