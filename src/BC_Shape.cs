/*
 * Contract for a collision shape: projecting onto an axis as centre-and-extents or min-and-max,
 * listing face and edge directions, support vertices, closest point, bounds and debug drawing.
 */
using UnityEngine;

public interface BC_Shape
{
    Vector3 Center { get; set; }
    void FindInterval(Vector3 X, out float center, out float extents);
    void FindSlab(Vector3 X, out float min, out float max);
    int NumFaceDirs { get; }
    Vector3 GetFaceDir(int i);
    int NumEdgeDirs { get; }
    Vector3 GetEdgeDir(int i);
    int GetSupportVerts(Vector3 X, Vector3[] verts);
    Vector3 GetClosestPoint(Vector3 point);
    Bounds Bounds { get; }
    void DrawDebug(Vector3 offset);
}
