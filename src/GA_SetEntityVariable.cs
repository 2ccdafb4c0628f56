/*
 * Sets a named state variable on the owner entity. When an expression holder is assigned, its
 * value is evaluated with the entity as context; otherwise the fixed value is used. Owners that
 * are not entities are ignored.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Actions/Set entity variable action")]
public class GA_SetEntityVariable : GameAction
{
   [SerializeField]
   private string _var;

   [SerializeField]
   private int _value;

   [SerializeField]
   private ExpressionHolder _expr;

   protected override void DoExecute(ActionData data)
   {
      Entity ent = data.owner as Entity;
      if (ent != null)
      {
         if (_expr != null)
         {
            ent.SetStateVariable(_var, _expr.Evaluate(ent));
         }
         else
         {
            ent.SetStateVariable(_var, _value);
         }
      }
   }
}
