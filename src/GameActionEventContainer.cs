using UnityEngine;
using System.Collections.Generic;

// Container that holds game action events and fires them. Since it's not a world object it doesn't know
// where the data is coming from, so we need to pass around position.
public class GameActionEventContainer
{
   List<IGameActionEvent> events;

   /// <summary>
   /// Nulls are ignored, and the list is allocated on the first add.
   /// </summary>
   public void Add(IGameActionEvent ev)
   {
      if (ev == null)
         return;

      if (events == null)
         events = new List<IGameActionEvent>();

      events.Add(ev);
   }

   public void Fire(Vector3 pos)
   {
      if (events != null)
      {
         // Events fire newest first, in reverse of the order they were added.
         for (int i = events.Count - 1; i >= 0; --i)
         {
            events[i].Fire(pos);
         }
      }
   }
}
