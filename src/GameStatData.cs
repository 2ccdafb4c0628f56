/*
 * Persistent asset that exposes the saver owner used for game stats.
 */
using UnityEngine;

[PersistentScriptableObject]
public class GameStatData : ScriptableObject
{
   [SerializeField]
   private SaverOwner _saver;

   public SaverOwner Saver { get { return _saver; } }
}
