// Part of the engine stand-in: GeometryUtility's frustum planes of a camera.
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }
    }
}
