/*
 * Sweeps one convex shape against another along their relative velocity with the separating axis
 * theorem, giving the first time of contact and its normal, or a push-out vector when they already
 * overlap. Each candidate axis passes through CollideThruAxis, which narrows a shared [tfirst,
 * tlast] window and keeps the smallest overlap; one axis whose window misses the shared one rules
 * out contact. Sphere pairs are solved with a quadratic, and a sphere against another shape adds
 * axes toward the closest point. After a hit, CalculateContacts estimates a contact point from
 * both shapes' support features at the contact time.
 */
using System;
using UnityEngine;

/// <summary>
/// Segment from P0 to P1; multiplying by a matrix maps both ends as points.
/// </summary>
public struct BC_LineSegment
{
    public Vector3 P0;
    public Vector3 P1;

    public BC_LineSegment(Vector3 P0, Vector3 P1)
    {
        this.P0 = P0;
        this.P1 = P1;
    }
    
    public static BC_LineSegment operator*(Matrix4x4 M, BC_LineSegment line)
	{
		Vector3 P0 = M.MultiplyPoint3x4(line.P0);
		Vector3 P1 = M.MultiplyPoint3x4(line.P1);
		return new BC_LineSegment(P0, P1);
	}
}

// collision stuff
public class BC_Collision
{
	public Vector3 normal;
	public Vector3 point;
	public float tcoll;

	public BC_Collision()
	{

	}

	public BC_Collision(BC_Collision other)
	{
		normal = other.normal;
		point = other.point;
		tcoll = other.tcoll;
	}

	public BC_Collision(Vector3 N, Vector3 P, float t)
	{
		normal = N;
		point = P;
		tcoll = t;
	}

	/// <summary>
	/// Copies normal and time from a sweep hit; point stays zero until CalculateContacts sets it.
	/// </summary>
	public BC_Collision(BC_Sweeps.SweepHit S)
	{
		normal = S.N;
		tcoll = S.t;
	}
}

public static partial class BC_Sweeps {
  /// <summary>
  /// Result of a sweep: unit normal N, push-out MTD when overlap is set, and contact time t.
  /// </summary>
  public struct SweepHit {
    public Vector3 N;
    public Vector3 MTD;
    public float t;
    public bool overlap;

    public SweepHit(Vector3 N, Vector3 MTD, float t, bool overlap) {
      this.N = N;
      this.MTD = MTD;
      this.t = t;
      this.overlap = overlap;
    }
  }

  /// <summary>
  /// Sentinel for an unset window end: tfirst starts at -InvalidFloat and tlast at InvalidFloat,
  /// and the comparisons below test for these exact values.
  /// </summary>
  private const float InvalidFloat = 1e20f;
  #region SAT

  private static void Swap<T>(ref T a, ref T b) {
    T tmp = a;
    a = b;
    b = tmp;
  }

  //slab intersect
  private static bool RaySlabIntersect(float smin, float smax,
                                       float rstart, float rdir,
                                       ref float tbenter, ref float tbexit) {
    // A ray parallel to the slab leaves the window unchanged and hits only if it starts between
    // smin and smax.
    if (Mathf.Abs(rdir) < 1e-7f) {
      return !(rstart < smin || rstart > smax);
    }
    // Entry and exit times along the ray: smin 2, smax 4, start 0, direction 2 give 1 and 2; a
    // negative direction gives them reversed, hence the swap.
    float tenter = (smin - rstart) / rdir;
    float texit = (smax - rstart) / rdir;
    if (texit < tenter) {
      Swap(ref tenter, ref texit);
    }
    // A slab window disjoint from the running one means no hit; otherwise the running window
    // shrinks to their overlap.
    if (tbenter > texit ||
        tenter > tbexit) {
      return false;
    }
    tbenter = Mathf.Max(tbenter, tenter);
    tbexit = Mathf.Min(tbexit, texit);
    return true;
  }

  /// <summary>
  /// Tests one axis X, whose squared length is x2 (1 for a unit axis). A's interval is compared
  /// against B's slab widened by maxA on both sides, and the shapes overlap on X when minA lies
  /// strictly inside the widened slab. Returns false only when this axis proves the shapes never
  /// meet inside the running window.
  /// </summary>
  public static bool CollideThruAxis<T,U>(Vector3 X, float x2,
                                          T A, U B,
                                          Vector3 V,
                                          ref float tfirst, ref float tlast,
                                          ref Vector3 Nfirst, ref Vector3 Nlast,
                                          ref bool useMTD,
                                          ref Vector3 MTD, ref Vector3 MTDAxis)
    where T:BC_Shape where U:BC_Shape {
    float minA;
    float maxA;
    A.FindInterval(X, out minA, out maxA);

    float minB;
    float maxB;
    B.FindSlab(X, out minB, out maxB);
    minB -= maxA;
    maxB += maxA;
    // Example with unit X: minA 0, maxA 1 and B's slab 0.5 to 2 widen to -0.5 to 3, so d0 = -0.5,
    // d1 = 3 and the axis overlaps.
    float d0 = (minB - minA);
    float d1 = (maxB - minA);
    bool overlap = d0 < 0 && d1 > 0;
    // useMTD stays true only while every axis tested so far overlaps, so one separated axis turns
    // off the push-out result for the whole sweep.
    useMTD = useMTD && overlap;
    if (useMTD) { //do the overlap (MTD) check before the swept check
      Vector3 Xtmp = X;
      // Smallest push along X: in the example above -d0 = 0.5 beats -d1 = -3 by magnitude, giving
      // 0.5 X, and the shortest such vector over all axes is kept. MTDAxis takes X's sign from the
      // widened slab's centre against minA, here 1.25 > 0 so +X.
      float smallestDist = Mathf.Abs(d0) < Mathf.Abs(d1) ? -d0 : -d1;
      Xtmp *= smallestDist/x2;
      if (Xtmp.sqrMagnitude < MTD.sqrMagnitude) {
        MTD = Xtmp;
        float dc = (minB+maxB) * 0.5f;
        MTDAxis = X * (dc > minA ? 1f : -1f);
      }
    }

    float denom = Vector3.Dot(X, V);
    //we use a low denom threshold because we're sweeping
    //with velocity, and so don't want to fail a sweep.
    //but denom==0 still means we won't ever collide
    if (Mathf.Abs(denom) < 1e-6f) {
      return overlap;
    }
    // Times at which minA reaches the widened slab's ends as the shapes move by V: d0 = 2, d1 = 5
    // and X·V = -1 give t0 = 2, t1 = 5, no swap, and Nfirst = -X.
    float t0 = -d0 / denom;
    float t1 = -d1 / denom;
    float sign = -1f;
    if (t0 > t1) {
      Swap(ref t0, ref t1);
      sign = 1;
    }

    // A window that misses the running one rules out contact; otherwise each end of the running
    // window is narrowed and its normal updated where this axis is tighter.
    if (t0 > tlast || t1 < tfirst) {
      return false;
    }
    if (t1 < tlast || tlast == InvalidFloat) {
      tlast = t1;
      Nlast = X * -sign;
    }
    if (t0 > tfirst || tfirst == -InvalidFloat) {
      tfirst = t0;
      Nfirst = X * sign;
    }
    return true;
  }
  #endregion SAT

  #region generic sweep

  /// <summary>
  /// Sweeps B along V, its motion relative to A, against A and finds the first contact with t in
  /// [0, tmax]. Shapes that already overlap report t = 0, overlap set and the push-out MTD, which
  /// points from A toward B. N is the unit contact normal, also pointing from A toward B. Spheres
  /// and edgeless shapes (points) take the sphere sweeps; the rest test the separating axes of
  /// both shapes' faces, their edge pairs and each edge crossed with V.
  /// </summary>
  public static bool GenericSATSweep<T,U>(T A, U B, Vector3 V, float tmax, out SweepHit hit)
    where T:BC_Shape where U:BC_Shape {
    // tfirst and tlast start at the sentinels so the first axis sets them outright; MTD starts
    // huge so the first overlapping axis's push always replaces it.
    hit = new SweepHit();
    float tfirst = -InvalidFloat;
    float tlast = InvalidFloat;
    Vector3 Nfirst = Vector3.zero;
    Vector3 Nlast = Vector3.zero;
    bool useMTD = true;
    Vector3 MTD = new Vector3(1e10f, 1e10f, 1e10f);
    Vector3 MTDAxis = Vector3.zero;

    int aDirs = A.NumEdgeDirs;
    int bDirs = B.NumEdgeDirs;
    BC_Sphere aSph = aDirs == 0 ? ((object)A as BC_Sphere) : null;
    BC_Sphere bSph = bDirs == 0 ? ((object)B as BC_Sphere) : null;

    // Spheres and edgeless shapes skip the generic face and edge axes.
    if (aSph != null || bSph != null) {
      if ((aSph != null && bDirs == 0) || (bSph != null && aDirs == 0)) {
        // sphere against sphere or point: a point is a sphere of radius 0
        Vector3 P0 = (aSph != null) ? aSph.P : A.Center;
        Vector3 P1 = (bSph != null) ? bSph.P : B.Center;
        float R0 = (aSph != null) ? aSph.R : 0f;
        float R1 = (bSph != null) ? bSph.R : 0f;
        if (!SphereSweep(P0, P1, R0, R1, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD)) {
          return false;
        }
        // on overlap SphereSweep's normal already points from A toward B
        MTDAxis = Nfirst;
      } else if (aSph != null) {
        // A is the sphere: its axes are B's face normals, B's edges crossed with V, and directions
        // toward B's closest point.
        if (!GenericSATSphereSweep<U>(aSph, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast,
                                      ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
      } else {
        // B is the sphere: sweep A along -V against it and turn the results back to A's side
        if (!GenericSATSphereSweep<T>(bSph, A, -V, ref tfirst, ref tlast, ref Nfirst, ref Nlast,
                                      ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
        Nfirst = -Nfirst;
        MTD = -MTD;
        MTDAxis = -MTDAxis;
      }
    } else {
      // two points never meet
      if (aDirs == 0 && bDirs == 0) {
        return false;
      }
      // Face normals of both shapes are candidate axes; any axis that rules out contact ends the
      // sweep early.
      for (int i = A.NumFaceDirs-1; i >= 0; --i) {
        if (!SweepAxis(A.GetFaceDir(i), A, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
      }
      for (int i = B.NumFaceDirs-1; i >= 0; --i) {
        if (!SweepAxis(B.GetFaceDir(i), A, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
      }
      // Edge pairs catch edge-on-edge contact, and each edge crossed with V adds the axes that
      // arise only from the motion; near-zero crosses are passed over in SweepAxis.
      for (int i = aDirs-1; i >= 0; --i) {
        Vector3 Ea = A.GetEdgeDir(i);
        for (int j = bDirs-1; j >= 0; --j) {
          if (!SweepAxis(Vector3.Cross(Ea, B.GetEdgeDir(j)), A, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis)) {
            return false;
          }
        }
        if (!SweepAxis(Vector3.Cross(Ea, V), A, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
      }
      for (int j = bDirs-1; j >= 0; --j) {
        if (!SweepAxis(Vector3.Cross(B.GetEdgeDir(j), V), A, B, V, ref tfirst, ref tlast, ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis)) {
          return false;
        }
      }
    }

    // useMTD still true means every tested axis overlapped, so the shapes already intersect and
    // the push-out is reported at t = 0 rather than a sweep time.
    if (useMTD) {
      hit = new SweepHit(MTDAxis.normalized, MTD, 0f, true);
      return true;
    }
    // The contact interval must be open, not over by t = 0, and begin within tmax.
    if (tfirst > tlast || tlast <= 0f || tfirst > tmax) {
      return false;
    }
    // CollideThruAxis gives the entry normal from B toward A.
    hit = new SweepHit(-Nfirst.normalized, Vector3.zero, Mathf.Max(tfirst, 0f), false);
    return true;
  }

  /// <summary>
  /// CollideThruAxis on the unit axis along X. A near-zero X is no axis and passes.
  /// </summary>
  private static bool SweepAxis<T,U>(Vector3 X, T A, U B, Vector3 V,
                                     ref float tfirst, ref float tlast,
                                     ref Vector3 Nfirst, ref Vector3 Nlast,
                                     ref bool useMTD, ref Vector3 MTD, ref Vector3 MTDAxis)
    where T:BC_Shape where U:BC_Shape {
    // Normalizing here lets CollideThruAxis take x2 as 1.
    if (X.sqrMagnitude < 1e-6f) {
      return true;
    }
    return CollideThruAxis<T,U>(X.normalized, 1f, A, B, V, ref tfirst, ref tlast,
                                ref Nfirst, ref Nlast, ref useMTD, ref MTD, ref MTDAxis);
  }
  #endregion generic sweep

  #region OBB-OBB
  //http://gamedev.stackexchange.com/questions/22070/separating-axis-theorem-sweeps
  public static bool OBB_OBB(BC_OBB A, BC_OBB B, Vector3 V, float tmax, out SweepHit hit) {
    // Plain wrapper over the generic sweep for two oriented boxes.
    return GenericSATSweep(A, B, V, tmax, out hit);
  }
  #endregion OBB-OBB

  #region Sphere2

  /// <summary>
  /// Sweeps the sphere at P1 with radius R1 along V against the sphere at P0 with radius R0,
  /// solving |P1 - P0 + V t| = R0 + R1 for t.
  /// </summary>
  private static bool SphereSweep(Vector3 P0, Vector3 P1, float R0, float R1, Vector3 V,
                                  ref float tfirst, ref float tlast, ref Vector3 N, ref Vector3 Nexit,
                                  ref bool validMTD, ref Vector3 MTD) {
    Vector3 dCenter = P1 - P0;
    float R = R1 + R0;
    float c = dCenter.sqrMagnitude - R * R;
    // Already overlapping past a small tolerance: the window collapses to t = 0 and MTD spans the
    // two nearest surface points. Centres (0,0,0) and (3,0,0) with radii 2 and 2 give c = 9 - 16 =
    // -7 and MTD = (2,0,0) - (1,0,0) = (1,0,0); validMTD is left as it was.
    if (c < -0.0001f) {
      tfirst = 0;
      tlast = 0;
      N = Nexit = dCenter;
      dCenter.Normalize();
      MTD = (P0+dCenter*R0) - (P1-dCenter*R1);
      return true;
    }
    float a = V.sqrMagnitude;
    float b = 2 * Vector3.Dot(V, dCenter);
    // Moving apart (b > 0) or barely moving means no future contact; MTD is still filled with the
    // vector between the nearest surface points.
    if (b > 0 || Mathf.Abs(a) < 1e-5f) {
      dCenter.Normalize();
      MTD = (P0 + dCenter * R0) - (P1 - dCenter * R1);
      return false;
    }
    float t1, t2;
    // Example: P0 at the origin, P1 (10,0,0), total radius 2, V (-2,0,0) give a = 4, b = -40, c =
    // 96 and times 4 and 6; at t = 4 the moving centre is at (2,0,0), exactly 2 away. The entry
    // normal -(2,0,0) points from the moving sphere back toward P0, and a real entry time turns
    // validMTD off.
    if (BC_Utils.Math.SolveQuadratic(a, b, c, out t1, out t2)) {
      if (t1 > t2) {
        Swap(ref t1, ref t2);
      }
      if (t1 > tfirst || tfirst == -InvalidFloat) {
        validMTD = false;
        tfirst = t1;
        N = -(P1 + V * t1 - P0);
      }
      if (t2 < tlast || tlast == InvalidFloat) {
        tlast = t2;
        Nexit = -(P1 + V * t2 - P0);
      }
      return true;
    }
    dCenter.Normalize();
    MTD = (P0+dCenter*R0) - (P1-dCenter*R1);
    return false;
  }

  /// <summary>
  /// Sphere against any shape B: B's face normals, then B's edges crossed with V, then up to five
  /// directions from the sphere's centre toward B's closest point, all narrowing one shared window.
  /// </summary>
  private static bool GenericSATSphereSweep<U>(BC_Sphere sphere, U B, Vector3 V,
                                               ref float tfirst, ref float tlast,
                                               ref Vector3 N, ref Vector3 Nexit,
                                               ref bool validMTD, ref Vector3 MTD,
                                               ref Vector3 MTDAxis) where U:BC_Shape {
    for (int i = B.NumFaceDirs-1; i >= 0; --i) {
      Vector3 X = B.GetFaceDir(i);
      if (!CollideThruAxis<BC_Sphere,U>(X, 1f, sphere, B, V,
                                        ref tfirst, ref tlast,
                                        ref N, ref Nexit,
                                        ref validMTD,
                                        ref MTD, ref MTDAxis)) {
        return false;
      }
    }
    for (int i = B.NumEdgeDirs-1; i >= 0; --i) {
      Vector3 X = Vector3.Cross(B.GetEdgeDir(i), V);
      float x2 = X.sqrMagnitude;
      if (x2 < 1e-6f) {
        continue;
      }
      if (!CollideThruAxis<BC_Sphere,U>(X.normalized, 1f, sphere, B, V,
                                        ref tfirst, ref tlast,
                                        ref N, ref Nexit,
                                        ref validMTD,
                                        ref MTD, ref MTDAxis)) {
        return false;
      }
    }
    //vertex axis
    float R2 = sphere.R * sphere.R;
    for (int i = 5; i > 0; --i) {
      // The sphere centre at the current entry time in B's frame, since B moves by V; the
      // direction to B's closest point from there gives the next axis, and the loop stops once
      // that point lies within the radius.
      Vector3 c = sphere.Center - V * tfirst;
      Vector3 closest = B.GetClosestPoint(c) - c;
      float d = closest.sqrMagnitude;
      closest.Normalize();
      if (!CollideThruAxis<BC_Sphere,U>(closest, 1f, sphere, B, V,
                                        ref tfirst, ref tlast,
                                        ref N, ref Nexit,
                                        ref validMTD,
                                        ref MTD, ref MTDAxis)) {
        return false;
      }
      if (d < R2 + 1e-5f) {
        break;
      }
    }
    return true;
  }
  #endregion Sphere2

  #region multi-contacts

  private static int CondToInt(bool b) {
    return b ? 1 : 0;
  }

  /// <summary>
  /// Point on segment A nearest the line through edge B: planeN is perpendicular to eB and lies in
  /// the plane of both edges, so the plane through B0 with that normal contains edge B, and A is
  /// cut there; t is clamped to keep the point on segment A.
  /// </summary>
  private static void GetEdgeEdgeContact(Vector3 A0, Vector3 A1, Vector3 B0, Vector3 B1, ref Vector3 P) {
    Vector3 eA = A1 - A0;
    Vector3 eB = B1 - B0;
    Vector3 cross = Vector3.Cross(eA, eB);
    Vector3 planeN = Vector3.Cross(cross, eB);
    float pD = Vector3.Dot(planeN, B0);
    float denom = Vector3.Dot(eA, planeN);
    // Parallel edges have no crossing: their four ends are averaged, as GetPolygonContacts does.
    if (denom == 0f) {
      P = (A0 + A1 + B0 + B1) * 0.25f;
      return;
    }
    float t = (pD - Vector3.Dot(A0, planeN)) / denom;
    t = Mathf.Clamp01(t);
    P = A0 + t * eA;
  }

  private static void GetPointFaceContacts(Vector3 A, Vector3 Bn, float bd, ref Vector3 P) {
    // A single vertex of A is taken as the contact point as it stands.
    P = A;
  }

  private static void GetPolygonContacts(Vector3[] Clipper, int iClipperSize,
                                         Vector3[] Poly, int iPolySize,
                                         ref Vector3 P) {
    //find centroid
    //get a rough contact area by averaging the points
    Vector3 avg = Vector3.zero;
    // The contact point is the plain average of every vertex from both features, not a clipped
    // overlap area.
    for (int i = iClipperSize-1; i >= 0; --i) {
      avg += Clipper[i];
    }
    for (int i = iPolySize-1; i >= 0; --i) {
      avg += Poly[i];
    }
    avg /= iClipperSize + iPolySize;
    P = avg;
  }

  //eh... kinda works
  private static void GetEdgeFaceContacts(Vector3[] Edge, Vector3[] Poly, int iPolySize,
                                         ref Vector3 P) {
    // Average of the edge ends and the face's vertices, projected onto the edge's line: edge
    // (0,0,0)-(2,0,0) with an average at (1,1,0) gives (1,0,0). The projection is not clamped to
    // the edge ends.
    GetPolygonContacts(Edge,2,Poly,iPolySize,ref P);
    Vector3 E = Edge[1] - Edge[0];
    P = Edge[0] + Vector3.Project(P - Edge[0], E);
  }

  public static void CalculateContacts<T,U>(T A, U B, Vector3 VA, Vector3 VB, BC_Collision hit) 
    where T : BC_Shape
    where U : BC_Shape {
    // Buffers of four vertices each receive one shape's support feature.
    Vector3[] Fa = new Vector3[4];
    Vector3[] Fb = new Vector3[4];
    hit.normal.Normalize();
    // A's support is taken along -normal and B's along +normal; the returned counts pick the case
    // below: 1 is a vertex, 2 an edge, more a face.
    int asizeclip = A.GetSupportVerts(-hit.normal, Fa);
    int bsizeclip = B.GetSupportVerts(hit.normal, Fb);
    // Each feature is shifted by its own velocity times the hit time, placing it where the contact
    // happens.
    for (int i = 0; i < asizeclip; ++i) {
      Fa[i] += VA * hit.tcoll;
    }
    for (int i = 0; i < bsizeclip; ++i) {
      Fb[i] += VB * hit.tcoll;
    }
    // A vertex on A wins over one on B when both features are single points.
    if (asizeclip == 1) {
      hit.point = Fa[0];
      return;
    }
    if (bsizeclip == 1) {
      hit.point = Fb[0];
      return;
    }
    if (asizeclip == 2) {
      if (bsizeclip == 2) {
        GetEdgeEdgeContact(Fa[0], Fa[1], Fb[0], Fb[1], ref hit.point);
      } else {
        GetEdgeFaceContacts(Fa, Fb, bsizeclip, ref hit.point);
      }
      return;
    } else if (bsizeclip == 2) {
      GetEdgeFaceContacts(Fb, Fa, asizeclip, ref hit.point);
      return;
    }
    // Face against face falls back to averaging all vertices.
    GetPolygonContacts(Fa, asizeclip, Fb, bsizeclip, ref hit.point);
  }
  #endregion multi-contacts
}
