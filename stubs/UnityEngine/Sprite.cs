// Part of the engine stand-in: sprites, a texture region with a pivot.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        /// <summary>The pivot in pixels from the rect's lower left corner.</summary>
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }
}
