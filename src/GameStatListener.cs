/*
 * Records game stats and forwards improved values to a platform sink. The first Instance access
 * looks up a sink by the platform's configured name. With no sink it caches a listener that drops
 * everything and reports inactive; otherwise it finds or makes a system object and gives it the
 * sink. PushStat compares each stat with its saved value, and only when the stat counts as updated
 * does it store the stat and forward it. Values are saved under a global or local gamestats path,
 * chosen by the stat's flag.
 */
using UnityEngine;

// A store for interested gamestat listeners, as well as a way to find out modified stats
// and a mechanism to tell PIE about the stat.
public class GameStatListener : MonoBehaviour, IGameStatListener
{
   public interface IStatSink
   {
      // A client implementation for pushing a stat to a remote peer (PIE).
      void PushStat(GameStatId id, StatData data);
   }

   public struct StatData
   {
      int value;
      int maxValue;

      public StatData(int value)
      {
         this.value = value;
         // The maximum equals the value, so Percent is 1.
         this.maxValue = value;
      }

      public StatData(int value, int maxValue)
      {
         this.value = value;
         this.maxValue = maxValue;
      }

      public int Value
      {
         get { return value; }
      }

      public float Percent
      {
         // This is float division: 3 of 4 gives 0.75, and a zero maximum gives infinity or NaN
         // instead of an exception.
         get { return (float)value / (float)maxValue; }
      }
   }

   [SerializeField]
   private GameStatData _currentData;

   IStatSink currentSink;

   private GameStatData CurrentData
   {
      get
      {
         if (_currentData == null)
         {
            // If the asset is missing, a fresh instance is used whose Saver may be null; in that
            // case IsUpdated returns true and StoreValue saves nothing.
            _currentData = UnityEngine.Resources.Load<GameStatData>("Gamestats/Data");
            if (_currentData == null)
            {
               _currentData = ScriptableObject.CreateInstance<GameStatData>();
            }
         }
         return _currentData;
      }
   }

   private void Setup(IStatSink sink)
   {
      currentSink = sink;
   }

   /// <summary>
   /// The weak flag is passed through unchanged: the check for updates uses true and storing uses
   /// false.
   /// </summary>
   private static void GetIdAndSaver(SaverOwner owner, GameStatId id, out IDataSaver saver, out string leaf, bool weak)
   {
      if (id.IsGlobal)
         saver = owner.GetSaverAndName("/global/gamestats/" + id.name, out leaf, weak);
      else
         saver = owner.GetSaverAndName("/local/gamestats/" + id.name, out leaf, weak);
   }

   // Check if this stat is updated compared to the stored value.
   private bool IsUpdated(GameStatId id, StatData data)
   {
      SaverOwner owner = CurrentData.Saver;
      if (owner != null)
      {
         string name;
         IDataSaver saver;
         GetIdAndSaver(owner, id, out saver, out name, true);
         // A saved 0.5 against a new 0.75 counts as updated, while an equal value does not. IncInt
         // stats skip both checks and always count as updated.
         if (id.Mode == GameStatId.TypeMode.Percent)
         {
            float oldPct = SaverOwner.LoadSaveData(name, saver, 0.0f);
            return oldPct < data.Percent;
         }
         else if (id.Mode == GameStatId.TypeMode.Int)
         {
            int oldValue = SaverOwner.LoadSaveData(name, saver, 0);
            return oldValue < data.Value;
         }
      }

      return true;
   }

   // Store a possibly updated value
   private void StoreValue(GameStatId id, StatData data)
   {
      SaverOwner owner = CurrentData.Saver;
      if (owner != null)
      {
         string name;
         IDataSaver saver;
         GetIdAndSaver(owner, id, out saver, out name, false);

         if (id.Mode == GameStatId.TypeMode.Percent)
         {
            saver.SaveFloat(name, data.Percent);
         }
         else if (id.Mode == GameStatId.TypeMode.Int)
         {
            saver.SaveInt(name, data.Value);
         }
         else if (id.Mode == GameStatId.TypeMode.IncInt)
         {
            // Increasing stats add up, so a saved 3 plus a pushed 2 stores 5.
            int oldValue = saver.LoadInt(name);
            oldValue += data.Value;
            saver.SaveInt(name, oldValue);
         }
      }
   }

   // A dummy implementation that just drops the message.
   private class DummyListener : IGameStatListener
   {
      void IGameStatListener.PushStat(GameStatId id, StatData data)
      {
      }

      bool IGameStatListener.IsActive { get { return false; } }
   }

   // Process pushed stats
   void IGameStatListener.PushStat(GameStatId id, StatData data)
   {
      if (IsUpdated(id, data))
      {
         StoreValue(id, data);
         // currentSink is set only by Setup, which Instance calls before it exposes this object.
         currentSink.PushStat(id, data);
      }
   }

   bool IGameStatListener.IsActive { get { return true; } }

   private static IStatSink GetSink()
   {
      IStatSink ret = Utility.CallCreateMethod<IStatSink>(PlatformInfo.Current.GamestatsSinkName, "Create", null);
      return ret;
   }

   /// <summary>
   /// Filled on first access and then kept, so the choice between the dummy and the real listener
   /// is made once.
   /// </summary>
   static IGameStatListener instance;

   public static IGameStatListener Instance
   {
      get
      {
         if (instance == null)
         {
            IStatSink sink = GetSink();
            if (sink == null)
            {
               instance = new DummyListener();
            }
            else
            {
               GameStatListener real = SystemRoot.FindOrMakeSystemObject<GameStatListener>("Gamestats", false);
               real.Setup(sink);
               instance = real;
            }
         }

         return instance;
      }
   }
}
