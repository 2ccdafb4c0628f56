/*
 * Spawns a random number of gibs through the object factory. Each gib is picked at random from the
 * list and placed at a random point within a sphere around the action position plus the offset.
 */
using UnityEngine;

// Spawns a random generated set of gibs when an action fires.
public class GA_SpawnGibs : GameAction
{
   [SerializeField]
   private SimpleObject[] _gibs;

   [SerializeField]
   private int _minNum = 1;

   [SerializeField]
   private int _maxNum = 1;

   [SerializeField]
   private float _spawnRadius = 0.1f;

   [SerializeField]
   private Vector3 _offset = Vector3.zero;

   protected override void DoExecute(ActionData data)
   {
      Vector3 basePos = data.pos;

      // The integer overload excludes the upper bound, so min 2 and max 4 give 2 or 3 gibs; equal
      // bounds give exactly that number.
      int numGibs = UnityEngine.Random.Range(_minNum, _maxNum);
      GeneralObjectFactory factory = GeneralObjectFactory.Instance;
      while (numGibs-- > 0)
      {
         Vector3 gibPos = UnityEngine.Random.insideUnitSphere * _spawnRadius + _offset + basePos;
         SimpleObject gib = _gibs[UnityEngine.Random.Range(0, _gibs.Length)];
         factory.GetObject(gib, gibPos);
      }
   }
}
