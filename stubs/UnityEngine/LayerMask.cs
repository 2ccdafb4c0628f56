// Part of the engine stand-in: LayerMask, a bit mask of the 32 layers, and the layer name table.
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        public int value;

        static readonly string[] layerNames = new string[32];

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

        // Stand-in only: the host names its layers here (the engine reads them from project settings).
        public static void SetLayerName(int layer, string name)
        {
            layerNames[layer] = name;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32)
            {
                return "";
            }
            return layerNames[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < 32; i++)
            {
                if (layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
