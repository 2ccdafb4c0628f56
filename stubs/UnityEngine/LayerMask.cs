// Part of the engine stand-in: LayerMask, a bit mask of the 32 layers.
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.value = intVal;
            return mask;
        }
    }
}
