/*
 * Builds a ribbon mesh behind a moving object. SetPoint records samples in local space; each
 * sample gives a strip edge running from its position along its rotated forward for _length, plus
 * a lifetime that LateUpdateObject counts down, dropping expired samples. Large jumps are filled
 * with Hermite-interpolated samples, and far points that reverse direction are not stored.
 * RebuildMesh turns the samples plus the latest input point into a quad strip whose colours fade
 * with remaining lifetime, and it uploads only colours when geometry is unchanged. Awake must run
 * before anything touches the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class BetterTrailRenderer : UpdateBehaviour, IBaseUpdateable, IUpdatable, ILateUpdatable
{
    /// <summary>
    /// P is the local position already pushed along N by _offset, N is the edge direction, R is the
    /// input rotation and t is the remaining lifetime in seconds.
    /// </summary>
    private struct Point
    {
        public Vector3 P, N;
        public Quaternion R;
        public float t;

        public Point(Vector3 P, Vector3 N, Quaternion R, float t)
        {
            this.P = P;
            this.N = N;
            this.t = t;
            this.R = R;
        }
    }


    [SerializeField]
    private Vector3 _forward = Vector3.forward, _up = Vector3.up;
    [SerializeField]
    private Color _color0 = Color.white, _color1 = Color.black;
    [SerializeField]
    private float _minDist = 0.1f, _time = 1.0f, _length = 1.0f;
    [SerializeField]
    private float _offset;
    [SerializeField]
    private bool _rebuildEveryUpdate;

    private List<Point> points = new List<Point>();
    private Mesh mesh = null;
    private BetterList<Vector3> savePoints = new BetterList<Vector3>();
    private BetterList<Vector2> saveCoords = new BetterList<Vector2>();
    private BetterList<Color> saveColors = new BetterList<Color>();
    private BetterList<int> saveTris = new BetterList<int>();
    /// <summary>
    /// lastP is the last stored sample and thirdLastP the one stored before it; currP is the latest
    /// input, stored or not, and always closes the strip.
    /// </summary>
    private Point lastP, currP, thirdLastP;
    private bool rebuild = false;
    /// <summary>
    /// Cleared in UpdateObject and set at the end of LateUpdateObject, so SetPoint rebuilds
    /// immediately only after this frame's late update has run.
    /// </summary>
    private bool hasUpdated;

    void IUpdatable.UpdateObject()
    {
        hasUpdated = false;
    }

    void ILateUpdatable.LateUpdateObject()
    {
        // Compacts in place: survivors shift down to index s, so only the tail from s needs
        // removing. For example, lifetimes 0.05 and 0.5 with deltaTime 0.1 leave one point at 0.4
        // and force a rebuild.
        int s = 0;
        int len = points.Count;
        for (int i = 0; i < points.Count; ++i)
        {
            var p = points[i];
            p.t -= Time.deltaTime;
            if (p.t > 0)
                points[s++] = p;
        }
        if (s != len)
        {
            points.RemoveRange(s, len - s);
            rebuild = true;
        }
        RebuildMesh();
        hasUpdated = true;
    }

    public float Length { get { return _length; } }
    public float time { get { return _time; } }

    void Awake()
    {
        var mf = GetComponent<MeshFilter>();
        if (mf == null)
        {
            mf = gameObject.AddComponent<MeshFilter>();
        }

        mesh = new Mesh();
        mf.mesh = mesh;
    }

    void OnDestroy()
    {
        if (mesh != null)
            Destroy(mesh);
    }

    Point NewPoint(Vector3 P, Quaternion R)
    {
        var N = R * _forward;
        return new Point(P + N * _offset, N, R, _time);
    }

    public void Reset()
    {
    	points.Clear ();
        rebuild = true;
        mesh.Clear();
    }

    /// <summary>
    /// True when either edge of the strip, the base point or the base plus N*r, moved more than
    /// sqrt(d2), so a pure rotation about the base still counts as movement.
    /// </summary>
    static bool IsFar(Point P0, Point P1, float r, float d2)
    {
        return (P0.P - P1.P).sqrMagnitude > d2 ||
            (P0.P + P0.N * r - (P1.P + P1.N * r)).sqrMagnitude > d2;
    }

    public void SetPoint(Vector3 P, Quaternion R)
    {
        bool firstPoint = false;
        if (points.Count == 0)
        {
            transform.position = P;
            firstPoint = true;
        }
        P = transform.InverseTransformPoint(P);

        var p = NewPoint(P, R);
        float minDist = _minDist * _minDist;
        // init first points to be the same as we got
        if (firstPoint)
        {
            // Seeding both history points with the first sample makes the direction deltas zero,
            // so the reversal test below is false at the start.
            lastP = thirdLastP = p;
        }
        var delta = thirdLastP.P - lastP.P;
        var delta2 = lastP.P - p.P;
        // True when the new step points back against the previous one (angle over 90 degrees);
        // such a far point only advances the history and is not stored.
        bool deltaDot = Vector3.Dot(delta, delta2) < 0;
        bool isFar = IsFar(lastP, p, _length, minDist);
        if (points.Count == 0 || isFar && !deltaDot)
        {
            if (points.Count > 0)
            {
                float dist1 = (lastP.P - p.P).sqrMagnitude;
                float dist2 = (lastP.P + lastP.N * _length - (p.P + p.N * _length)).sqrMagnitude;
                float dist = Mathf.Max(dist1, dist2);
                // Squared distances are compared, so filling starts when an edge moved more than
                // twice _minDist.
                if (dist > minDist * 4)
                {
                    Vector3 P0 = lastP.P - lastP.N * _offset;
                    Vector3 P1 = P;
                    Vector3 m0 = (thirdLastP.R * _up * 0.75f + thirdLastP.R * _forward * 0.25f) * _minDist;
                    Vector3 m1 = (p.R * _up * 0.75f - p.R * _forward * 0.25f) * _minDist;
                    // Spaces fill samples about _minDist apart: a squared distance of 1.0 with
                    // _minDist 0.1 gives step 0.1 and samples at f = 0.1 through about 0.9.
                    float step = _minDist / Mathf.Sqrt(dist);
                    var pR = lastP.R;
                    for (float f = step; f < 1; f += step)
                    {
                        float f2 = f * f, f3 = f2 * f;
                        // Cubic Hermite basis weights blend the offset-free P0, the raw local P1
                        // and the tangents m0 and m1; rotations are slerped over the same
                        // parameter.
                        float h00 = 2 * f3 - 3 * f2 + 1;
                        float h10 = f3 - 2 * f2 + f;
                        float h01 = -2 * f3 + 3 * f2;
                        float h11 = f3 - f2;
                        var Pi = h00 * P0 + h10 * m0 + h01 * P1 + h11 * m1;
                        var Ri = Quaternion.Slerp(pR, R, f);
                        points.Add(NewPoint(Pi, Ri));
                    }
                }
            }
            thirdLastP = lastP;
            lastP = p;
            points.Add(p);
            rebuild = true;
        }
        else if (isFar && deltaDot)
        {
            thirdLastP = lastP;
            lastP = p;
        }
        currP = p;

        bool hasUpdated = false;
        // An immediate rebuild happens only after this frame's late update and while the layer is
        // unpaused; otherwise the pending flag waits for the next LateUpdateObject.
        if (rebuild && this.hasUpdated && !IsUpdateLayerPaused)
        {
            hasUpdated = true;
            RebuildMesh();
        }
        // Forces full geometry at the next rebuild even when no point was stored, so the moving
        // end point stays current.
        if (_rebuildEveryUpdate && !hasUpdated)
            rebuild = true;
    }

    private void RebuildMesh()
    {
        savePoints.Clear();
        saveCoords.Clear();
        saveColors.Clear();

        BetterList<Vector3> vertices = savePoints;
        BetterList<Vector2> coords = saveCoords;
        BetterList<Color> colors = saveColors;

        float x = 0;
        // Calculate the uvs, and sample the gradient at the same time
        float xStep = 1.0f / points.Count, invTime = 1.0f / _time;
        Color color = _color0 - _color1;
        if (rebuild)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                var p = points[i];
                vertices.Add(p.P);
                vertices.Add(p.P + p.N * _length);
                coords.Add(new Vector2(x, 0));
                coords.Add(new Vector2(x, 1));
                // f is the fraction of lifetime left, so a fresh point gets _color0 and one about
                // to expire approaches _color1.
                float f = p.t * invTime;
                var c = _color1 + color * f;
                colors.Add(c);
                colors.Add(c);
                x += xStep;
            }
            vertices.Add(currP.P);
            vertices.Add(currP.P + currP.N * _length);
            coords.Add(new Vector2(1, 0));
            coords.Add(new Vector2(1, 1));
        } 
        else
        {
            for (int i = 0; i < points.Count; ++i)
            {
                var p = points[i];
                float f = p.t * invTime;
                var c = _color1 + color * f;
                colors.Add(c);
                colors.Add(c);
                x += xStep;
            }
        }
        colors.Add(_color0);
        colors.Add(_color0);

        if (rebuild)
        {
            var triangles = saveTris;
            triangles.Clear();
            for (int i = 2; i < vertices.Count; i += 2)
            {
                // 0--2
                // |  |
                // 1--3
                triangles.Add(i - 2);
                triangles.Add(i - 1);
                triangles.Add(i);
                triangles.Add(i - 1);
                triangles.Add(i + 1);
                triangles.Add(i);
            }

            // Clearing first keeps the old triangle indices from referring past a smaller new
            // vertex array.
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
    		mesh.uv = coords.ToArray();
            mesh.colors = colors.ToArray();
    		mesh.triangles = triangles.ToArray();
        }
        else
            mesh.colors = colors.ToArray();

        rebuild = false;
    }
}
