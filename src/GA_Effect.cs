/*
 * Plays the configured quick effect at the action's position and power. When a target entity is
 * given, it also takes graphics, facing normal and sound context from that entity.
 */
using UnityEngine;

public class GA_Effect : GameAction
{
   [SerializeField]
   private BaseQuickEffect _effect;

   protected override void DoExecute(ActionData data)
   {
      BaseQuickEffect.EffectData effectData = new BaseQuickEffect.EffectData();
      effectData.pos = data.pos;
      effectData.power = data.power;
      if (data.target != null)
      {
         effectData.graphics = data.target.RealGraphics;
         effectData.normal = data.target.ForwardVector;
         effectData.sndContext = data.target.SoundContext;
      }

      EffectFactory.Instance.PlayQuickEffect(_effect, effectData);
   }
}
