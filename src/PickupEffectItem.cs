/*
 * Plays a quick effect at the receiving entity's position, facing and graphics, with power 1. It
 * is skipped on fast applies unless _fireOnFast is set.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Pickup effect item")]
public class PickupEffectItem : ItemComponent {
	[SerializeField]
	BaseQuickEffect _effect;
	[SerializeField]
	bool _fireOnFast;

	protected override void DoApply (Entity toEntity, bool fast) {
		if (!fast || _fireOnFast) {
			var dat = new BaseQuickEffect.EffectData ();
			dat.pos = toEntity.WorldPosition;
			dat.normal = toEntity.ForwardVector;
			dat.power = 1f;
			dat.graphics = toEntity.RealGraphics;
			dat.sndContext = toEntity.SoundContext;
			EffectFactory.Instance.PlayQuickEffect (_effect, dat);
		}
	}
}
