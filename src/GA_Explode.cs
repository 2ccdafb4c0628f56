/*
 * Fires the configured explosion at the action's position and power, tracing against the chosen
 * layers. It can leave out the owner and can apply the owner entity's local modifiers.
 */
using UnityEngine;

// Simple game action to trigger boss and object explodies.
[AddComponentMenu("Ittle 2/Actions/Explode action")]
public class GA_Explode : GameAction
{
   [SerializeField]
   Explosion _explosionData;

   [SerializeField]
   LayerMask _traceLayer = new LayerMask();

   [SerializeField]
   bool _ignoreOwner = true;

   [SerializeField]
   bool _useOwnerMods = true;

   protected override void DoExecute(ActionData data)
   {
      Component ignoreTarget = _ignoreOwner ? data.owner : null;
      EntityDataModifier ownerMods = null;

      if (_useOwnerMods)
      {
         // Owners that are not an Entity leave ownerMods null.
         Entity entity = data.owner as Entity;
         if (entity != null)
         {
            ownerMods = entity.LocalMods;
         }
      }

      _explosionData.Fire(data.pos, _traceLayer.value, ignoreTarget, data.power, ownerMods);
   }
}
