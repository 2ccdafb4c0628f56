using UnityEngine;

// A basic gamestat, used to identify a given stat. Also stores some metadata, like if
// this is a global value (so it's not stored on a per-level basis).
[PersistentScriptableObject]
public class GameStatId : ScriptableObject
{
   /// <summary>
   /// Int and Percent keep the best value seen. IncInt adds each pushed value to a running total.
   /// </summary>
   public enum TypeMode
   {
      Int,
      Percent,
      IncInt
   }

   [SerializeField]
   private TypeMode _mode;

   /// <summary>
   /// Global stats are saved under /global, the others under /local.
   /// </summary>
   [SerializeField]
   private bool _isGlobal = true;

   public TypeMode Mode
   {
      get { return _mode; }
   }

   public bool IsGlobal
   {
      get { return _isGlobal; }
   }
}
