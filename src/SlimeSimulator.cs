/*
 * Simulates a cloud of particles that attract or repel each other through a distance curve, fall
 * under gravity and collide with a plane, then hands their positions and bounds to a SlimeRenderer
 * every frame. Physics runs in FixedUpdate. Once every particle is slow and one is near the plane,
 * the component disables itself, or it restarts with fresh positions if _restart is set.
 */
using UnityEngine;

public class SlimeSimulator : MonoBehaviour {
    public struct Part {
        public Vector3 pos;
        public Vector3 vel;
        public Vector3 force;
    }

    /// <summary>
    /// xyz is the plane normal and w its distance; the default Vector3.up converts to (0,1,0,0).
    /// </summary>
    [SerializeField]
    private Vector4 _plane = Vector3.up;
    private new UnityEngine.Plane plane;
    [SerializeField]
    private Vector3 _size = Vector3.one;
    [SerializeField]
    private int _parts = 35;
    [SerializeField]
    private Vector2 _forceScale = Vector2.one;
    [SerializeField]
    private float _fric = 0.95f;
    [SerializeField]
    private float _bounce = 0.25f;
    [SerializeField]
    private Vector3 _gravity = -Vector3.up;
    [SerializeField]
    private float _cutoffVel = 0.001f;
    [SerializeField]
    private AnimationCurve _forces;
    [SerializeField]
    private bool _restart;

    [SerializeField]
    private SlimeRenderer _renderer;

    private Part[] parts;

    private Vector3 pointMin;
    private Vector3 pointMax;

    private void Setup() {
        plane = new UnityEngine.Plane(new Vector3(_plane.x,_plane.y,_plane.z).normalized, _plane.w);
        parts = new Part[_parts];

        //Setup parts
        for (int i = parts.Length - 1; i >= 0; i--) {
            // Starting positions fall inside an ellipsoid with radii _size, and a new array leaves
            // velocity and force at zero.
            parts[i].pos = MathUtility.CompMul(Random.insideUnitSphere, _size);
        }
    }

    void Start() {
        Setup();
    }

    void FixedUpdate() {
        //handle forces
        for (int i = parts.Length - 1; i >= 0; i--) {
            Vector3 frc = Vector3.zero;
            Vector3 a = parts[i].pos;
            // Each pair is visited once and gets equal and opposite forces. The magnitude is
            // _forceScale.y times the curve at dist times _forceScale.x, and a positive value
            // pulls the pair together; e.g. dist 2, scale (0.5, 3) and curve(1) = 0.4 give 1.2.
            // The 1e-6 avoids dividing by zero for coincident parts.
            for (int j = i - 1; j >= 0; j--) {
                //Add force
                Vector3 toOther = (parts[j].pos - a);
                float dist = toOther.magnitude;
                toOther *= (_forceScale.y * _forces.Evaluate(dist * _forceScale.x)) / (dist + 1e-6f);
                parts[j].force -= toOther;
                frc += toOther;
            }
            parts[i].force += frc;
        }

        float maxV = 0;
        float maxHeight = 10;
        float dt = Time.deltaTime;

        Vector3 minP = parts[0].pos;
        Vector3 maxP = minP;

        //Handle physics
        for (int i = parts.Length - 1; i >= 0; i--) {
            Vector3 pos = parts[i].pos;
            Vector3 vel = parts[i].vel;
            Vector3 accel = parts[i].force;

            Vector3 old = pos;

            //verlet sim with collisions
            pos += (vel + 0.5f * accel * dt) * dt;
            vel += accel * dt;

            Vector3 travel = pos - old;

            //do collisions
            float oldDist = Vector3.Dot(plane.normal, old) + plane.distance;
            float newDist = Vector3.Dot(plane.normal, pos) + plane.distance;
            maxHeight = Mathf.Min(oldDist, maxHeight);
            // A part already below the plane is moved onto it, and newDist is set equal to oldDist
            // so that no crossing is detected.
            if (oldDist < 0) {
                //old is clipping, project it back out using the new
                pos -= plane.normal * newDist;
                newDist = oldDist;
            }

            if (Mathf.Sign(oldDist) != Mathf.Sign(newDist)) {
                //we move through the plane, need to treat it like a collision
                float frac = oldDist / (oldDist - newDist);
                Vector3 partialMove = travel * (1 - frac);

                Vector3 normalV = Vector3.Project(partialMove, plane.normal);
                Vector3 tanV = partialMove - normalV;

                //feed the remaining vel back in
                pos = old + travel * frac + tanV * _fric - normalV * _bounce;

                //adjust velocity too
                Vector3 vNormal = Vector3.Project(vel, plane.normal);
                Vector3 vTan = vel - vNormal;
                vel = vTan * _fric - vNormal * _bounce;
            }

            parts[i].pos = pos;
            parts[i].vel = vel;
            // Force restarts at gravity so that the next step's pair forces add to it.
            parts[i].force = _gravity;

            minP = Vector3.Min(pos, minP);
            maxP = Vector3.Max(pos, maxP);

            //check if moving
            maxV = Mathf.Max(maxV, vel.sqrMagnitude);
        }

        pointMin = minP;
        pointMax = maxP;

        // maxV holds the largest squared speed, and maxHeight the lowest distance above the plane,
        // capped at 10.
        if (maxV < _cutoffVel && maxHeight < 0.25f) {
            //stop
            enabled = false;
            UpdateMesh();

            if (_restart) {
                Setup();
                enabled = true;
            }
        }
    }

    void Update() {
        UpdateMesh();
    }

    void UpdateMesh() {
        if (parts != null && _renderer != null) {
            _renderer.RenderSlime(parts, pointMin, pointMax);
        }
    }
}
