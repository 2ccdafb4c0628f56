// Part of the engine stand-in: screen and system facts; nothing is drawn.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        public static bool supportsRenderTextures { get { return true; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
    }

    public enum NPOTSupport { None, Restricted, Full }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() { return 0; }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
