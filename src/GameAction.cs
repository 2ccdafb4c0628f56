/*
 * Base for parametrized actions. Callers build an ActionData with a position, power, an optional
 * target and owner, and named extra objects, then call Execute, which passes it to the subclass's
 * DoExecute.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


// GameAction is a class with parametrized behaviours, for those times when behaviour cannot be
// defined as one-liners inside event boxes.
public abstract class GameAction : MonoBehaviour
{
   // Action arguments.
   public class ActionData
   {
      public Vector3 pos;
      public float power;
      public Entity target;
      public Component owner;
      public Quaternion rotation;

      /// <summary>
      /// Created only when the first non-null value is added, so empty action data carries no
      /// dictionary.
      /// </summary>
      Dictionary<string, object> extra;

      public ActionData(Vector3 pos, float power = 1, Entity target = null, Component owner = null)
      {
         this.pos = pos;
         this.power = power;
         this.target = target;
         this.owner = owner;
         this.rotation = Quaternion.identity;
      }

      public void AddExtra(string name, object data)
      {
         // Null values are dropped, so a null result from GetExtra always means the name is
         // absent.
         if (data == null)
            return;
         if (extra == null)
            extra = new Dictionary<string, object>();
         extra[name] = data;
      }

      public object GetExtra(string name)
      {
         if (extra == null)
            return null;
         object ret;
         extra.TryGetValue(name, out ret);
         return ret;
      }

      /// <summary>
      /// Removes the entry only when it exists and is of type T. An entry of another type stays in
      /// place and the call returns null, so each value can be taken once.
      /// </summary>
      public T StealExtra<T>(string name) where T : class
      {
         T ret = GetExtra(name) as T;
         if (ret != null)
         {
            extra.Remove(name);
            return ret;
         }
         return default(T);
      }
   }

   protected abstract void DoExecute(ActionData data);


   public void Execute(ActionData data)
   {
      DoExecute(data);
   }
}
