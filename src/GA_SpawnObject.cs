using UnityEngine;

// Spawns a room object at the location of the action.
[AddComponentMenu("Ittle 2/Actions/Spawn room object action")]
public class GA_SpawnObject : GameAction
{
   [SerializeField]
   private RoomObject _prefab;

   [SerializeField]
   private bool _rotate = true;

   // Steal the 'onDespawn' event slot of the action data to attach this to the newly spawned room object's
   // despawn event.
   [SerializeField]
   private bool _stealDespawnEvent = true;

   protected override void DoExecute(ActionData data)
   {
      RoomObject newObj = RoomObjectFactory.Instance.GetObject(_prefab, data.pos);
      if (_rotate)
      {
         // The action's rotation is composed onto the prefab's own rotation. An identity rotation
         // leaves the prefab as authored.
         newObj.transform.rotation = _prefab.transform.rotation * data.rotation;
      }

      if (_stealDespawnEvent)
      {
         // This removes onDespawn from the data, so later actions sharing it won't see it. A
         // missing or wrong-typed entry yields null.
         newObj.RegisterDespawnEvent(data.StealExtra<IGameActionEvent>("onDespawn"));
      }
   }
}
