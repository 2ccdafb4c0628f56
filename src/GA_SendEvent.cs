using UnityEngine;

// Fires a named event in the generic game events object.
[AddComponentMenu("Ittle 2/Actions/Send event action")]
public class GA_SendEvent : GameAction
{
   [SerializeField]
   private string _eventName;

	protected override void DoExecute(ActionData data)
   {
      // The action's owner is passed along with the event.
      GenericGameEvents.Instance.SendEvent(_eventName, data.owner);
   }
}
