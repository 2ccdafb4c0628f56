using UnityEngine;

// A compound game action is a game action that can conbine multiple actions in a sequence, for when a prefab's behaviour
// should start with multiple actions like exploding + playing a sound.
[AddComponentMenu("Ittle 2/Actions/Compound game action")]
public class GA_Compound : GameAction
{
   [SerializeField]
   private GameAction[] _realActions;

   /// <summary>
   /// Actions run in array order and share one ActionData, so an extra stolen by one action is gone
   /// for the next. Null slots are skipped.
   /// </summary>
   protected override void DoExecute(ActionData data)
   {
      for (int i = 0; i < _realActions.Length; i++) 
      {
         var action = _realActions[i];
         if (action != null)
            action.Execute(data);
      }
   }
}
