/*
 * Turns a local center and radius into a world-space BC_Sphere, cached as the collider's Shape and
 * refreshed in place by ResetShape. The static draw helpers show a wire or filled sphere plus an
 * outline circle facing the current camera.
 */
using UnityEngine;
using BC_Utils;

public class BC_ColliderSphere: BC_Collider {
	
	private BC_Sphere savedShape;
	
	[SerializeField]
	private Vector3 _center = Vector3.zero;
	[SerializeField]
	private float _radius = 0.5f;
	
	
	public BC_Sphere Sphere {
		get {
			Vector3 scale = base.transform.lossyScale;
			// The largest scale axis is used, so under non-uniform scale the sphere covers the
			// stretched shape; scale (1, 2, 0.5) with radius 0.5 gives a world radius of 1.
			float maxScale = Math.Max(scale.x, scale.y, scale.z);
			return new BC_Sphere(base.transform.TransformPoint(_center), _radius * maxScale );
		}
	}
	
	
	public Vector3 Center {
		get { return _center; }
		set { _center = value; }
	}
	
	public float Radius {
		get { return _radius; }
		set { _radius = value; }
	}

	public override BC_Shape Shape {
		get { 
			// The cached sphere is created on first read and kept until ResetShape updates it.
			if(savedShape == null)
				savedShape = Sphere;
				
			return savedShape;
		}
	}
	
	public override void ResetShape()
	{
		if(savedShape != null) {
			Vector3 scale = base.transform.lossyScale;
			float maxScale = Math.Max(scale.x, scale.y, scale.z);
			savedShape.Update( base.transform.TransformPoint(_center), _radius * maxScale);
		}
	}
	
	public override Bounds Bounds  {
		// Computed fresh from the transform, not from the cached shape.
		get { 
			Vector3 scale = base.transform.lossyScale;
			float maxScale = Math.Max(scale.x, scale.y, scale.z);
			return new Bounds(
					base.transform.TransformPoint(_center),
					Vector3.one * (_radius*maxScale * 2)
				);
		}
	}
	
	public static void DrawCircle(Vector3 C, Vector3 X, Vector3 Y, float r, int steps)
	{		
		// The loop steps p from inc up to 1, so with 32 steps each segment covers 1/32 of a full
		// turn.
		float inc = 1.0f / steps;
		X *= r;
		Y *= r;
		
		Vector3 P1 = C + X;
		
		for(float p = inc; p <= 1.0f ; p = p + inc)
		{	
			float t = p * Mathf.PI * 2;
			float sint = Mathf.Sin(t);
			float cost = Mathf.Cos(t);
			
			Vector3 P2 = C + X * cost + Y * sint;
			Gizmos.DrawLine(P1, P2);
			
			P1 = P2;
		}
		
	}
	
	public static void DrawSphere(BC_Sphere S, Vector3 offset, bool filled = false)
	{
		if(filled)
			Gizmos.DrawSphere(S.P + offset, S.R);
		else
			Gizmos.DrawWireSphere(S.P + offset, S.R);
			
		Camera cam = Camera.current;
		if(cam) {
			Vector3 C = cam.transform.position;
			// Camera center pointing towards S center
			Vector3 vToCam = (S.Center + offset - C).normalized;
			
			Vector3 p1 = Vector3.zero;
			// The helper axis is switched when the view direction is nearly along world right, so
			// the cross products below do not fall towards zero.
			if(Mathf.Abs(Vector3.Dot(vToCam, Vector3.right)) > 0.95f) {
				p1 = Vector3.forward;
			} else {
				p1 = Vector3.right;
			}
			
			// The two crosses give a pair of unit axes perpendicular to the view direction, so the
			// circle shows the sphere's outline as seen from the camera.
			Vector3 p2 = Vector3.Cross(p1, vToCam).normalized;
			p1 = Vector3.Cross(p2, vToCam).normalized;
			
			DrawCircle(S.P + offset, p1,p2, S.R, 32);
		}
	}
	
	
}
