/*
 * Holds a box aligned to the world axes as a center P and half-sizes extents, and answers the
 * queries a separating-axis test asks of it. These are the box's projected interval on an axis,
 * its face and edge axes, the feature on one side of a direction, the closest point and the eight
 * corners. GetSupportVerts and GetCorner both scale the unit-cube table Verts by the extents, and
 * Faces lists four Verts indices per face. Update overwrites center and extents so one cached
 * instance can follow a moving collider.
 */
using UnityEngine;

using BCMathMD = BC_Utils.Math;

//axis aligned bounding box
public class BC_AABB : BC_Shape {
  public Vector3 P;
  public Vector3 extents;
  public BC_AABB(Vector3 P, Vector3 E) {
    this.P = P;
    extents = E;
  }

  private const float FaceThresh = 0.9999f;
  private const float EdgeThresh = 0.0026f;
  private static readonly Vector3[] Verts = new Vector3[] { new Vector3(-1, -1, -1),
                                                            new Vector3( 1, -1, -1),
                                                            new Vector3( 1, -1,  1),
                                                            new Vector3(-1, -1,  1),
                                                            new Vector3(-1,  1, -1),
                                                            new Vector3( 1,  1, -1),
                                                            new Vector3( 1,  1,  1),
                                                            new Vector3(-1,  1,  1)};
  private static readonly int[,] Faces  = new [,] {{4,0,3,7},
                                                   {1,5,6,2},
                                                   {0,1,2,3},
                                                   {7,6,5,4},
                                                   {5,1,0,4},
                                                   {6,7,3,2}};
    private static readonly Vector3[] Axes = new[]{ Vector3.right, Vector3.up, Vector3.forward };
    public Vector3 Center { get { return P; } set { P = value; } }
    public Bounds Bounds { get { return new Bounds(P, extents*2f); } }

    /// <summary>
    /// Projects the box onto X: center is the projected P and e the half-length, summing each
    /// extent weighted by the size of X on that axis; for X = (1,0,0) and extents (2,3,4), e is 2,
    /// and a longer X scales both results.
    /// </summary>
    public void FindInterval(Vector3 X, out float center, out float e) {
      center = Vector3.Dot(X, P);
      e = Mathf.Abs(X.x) * extents.x +
          Mathf.Abs(X.y) * extents.y +
          Mathf.Abs(X.z) * extents.z;
    }
    /// <summary>
    /// Same projection as FindInterval, returned as the interval ends center - e and center + e.
    /// </summary>
    public void FindSlab(Vector3 X, out float min, out float max) {
      float center = Vector3.Dot(X, P);
      float e = Mathf.Abs(X.x) * extents.x +
                Mathf.Abs(X.y) * extents.y +
                Mathf.Abs(X.z) * extents.z;
      min = center - e;
      max = center + e;
    }

    #region sat-ness
    public int NumFaceDirs {
      get {
        return 3;
      }
    }
    /// <summary>
    /// An axis aligned box has its face normals and its edge directions on the world axes, so both
    /// getters index Axes and i must be 0 to 2.
    /// </summary>
    public Vector3 GetFaceDir(int i) {
      return Axes[i];
    }
    public int NumEdgeDirs {
      get {
        return 3;
      }
    }
    public Vector3 GetEdgeDir(int i) {
      return Axes[i];
    }
    #endregion sat-ness
    /// <summary>
    /// Returns the face, edge or corner reached by moving against X, written into verts, which
    /// needs room for four points; every offset is negated, so X = (1,0,0) picks face 1, whose
    /// Verts have x = +1, placed at x = P.x - extents.x. The thresholds suit a unit-length X.
    /// </summary>
    public int GetSupportVerts(Vector3 X, Vector3[] verts) {
      Vector3 axisX = Vector3.zero;
      for (int i = 0; i < 3; ++i) {
        axisX[i] = X[i];
        // A component above 0.9999 means X runs along axis i, so that whole face is returned;
        // axisX is filled as the loop goes, so any index already checked has been copied.
        if (Mathf.Abs(axisX[i]) > FaceThresh) { //if pointing along an axis
          int face = Mathf.Sign(axisX[i]) == -1 ? i*2 : (i*2)+1;
          for (int j = 0; j < 4; ++j) {
            Vector3 vert = Verts[Faces[face,j]];
            Vector3 nvert = new Vector3(vert.x*-extents.x,
                                        vert.y*-extents.y,
                                        vert.z*-extents.z);
            verts[j] = P + nvert;
          }
          return 4;
        }
      }
      for (int i = 0; i < 3; ++i) {
        // A near-zero component means X is perpendicular to axis i, so the edge parallel to that
        // axis is returned; for X = (0.001, 0.6, 0.8) this is the x edge at y = -extents.y and z =
        // -extents.z.
        if (Mathf.Abs(axisX[i]) < EdgeThresh) {
          int y = (i+1) % 3;
          int z = (i+2) % 3;
          Vector3 ep0 = P + Axes[y] * (Mathf.Sign(axisX[y])*-extents[y]) +
                        Axes[z] * (Mathf.Sign(axisX[z])*-extents[z]);
          // ep0 is that edge's midpoint, and the two ends lie extents[i] either side of it along
          // the axis.
          verts[0] = ep0 + Axes[i]*-extents[i];
          verts[1] = ep0 - Axes[i]*-extents[i];
          return 2;
        }
      }
      // Otherwise a single corner is returned; Mathf.Sign gives 1 for zero, so a zero component
      // takes the negative extent.
      Vector3 nVert = new Vector3(Mathf.Sign(axisX.x)*-extents.x,
                                  Mathf.Sign(axisX.y)*-extents.y,
                                  Mathf.Sign(axisX.z)*-extents.z);
      verts[0] = P + nVert;
      return 1;
    }
    /// <summary>
    /// Clamps the offset from the center to the extents on each axis, so a point inside the box
    /// comes back unchanged.
    /// </summary>
    public Vector3 GetClosestPoint(Vector3 point) {
      Vector3 dir = point - P;
      Vector3 o = P;
      for (int i = 0; i < 3; ++i) {
        float dist = Mathf.Clamp(dir[i], -extents[i], extents[i]);
        o[i] += dist;
      }
      return o;
    }

    public int NumCorners { get { return 8; } }
    /// <summary>
    /// Corners follow Verts order: 0 to 3 are the ring at y = -extents.y, 4 to 7 the ring at
    /// +extents.y, which DrawAABB relies on.
    /// </summary>
    public Vector3 GetCorner(int i) {
      Vector3 vert = BCMathMD.CompMul(Verts[i], extents);
      return P+vert;
    }

    #region update-ness
    public void Update(Vector3 P, Vector3 e) {
      this.P = P;
      this.extents = e;
    }
    #endregion update-ness

    #region gizmo-ness
    public void DrawDebug(Vector3 offset) {
      BC_ColliderAABB.DrawAABB(this, offset);
    }
    #endregion gizmo-ness
}
