// Part of the engine stand-in: GeometryUtility, frustum planes and plane/box tests.
// CalculateFrustumPlanes(Camera) belongs with Camera and can be added in a partial part.
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        // Planes face inward, in the order left, right, bottom, top, near, far (clip space -w..w on each axis).
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            if (planes == null || planes.Length != 6)
            {
                throw new System.ArgumentException("Planes array must be of length 6.");
            }
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            planes[0] = PlaneFromRow(r3 + r0);
            planes[1] = PlaneFromRow(r3 - r0);
            planes[2] = PlaneFromRow(r3 + r1);
            planes[3] = PlaneFromRow(r3 - r1);
            planes[4] = PlaneFromRow(r3 + r2);
            planes[5] = PlaneFromRow(r3 - r2);
        }

        static Plane PlaneFromRow(Vector4 p)
        {
            Vector3 n = new Vector3(p.x, p.y, p.z);
            float mag = n.magnitude;
            Plane plane = new Plane();
            if (mag > 0f)
            {
                plane.normal = n / mag;
                plane.distance = p.w / mag;
            }
            return plane;
        }

        // False only when the box lies wholly behind (on the negative side of) some plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float reach = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (Vector3.Dot(n, c) + planes[i].distance + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
