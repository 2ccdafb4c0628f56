/*
 * Builds a world-space BC_Prism from serialized local center, extents and three axes, and caches
 * it as the collider's Shape. ResetShape refreshes the cached prism in place from the current
 * transform. DrawPrism draws its six corners as gizmo lines.
 */
using UnityEngine;
using BC_Utils;

public class BC_ColliderPrism: BC_Collider {
	
	private BC_Prism savedShape;
	
	[SerializeField]
	private Vector3 _center = Vector3.zero;
	[SerializeField]
	private Vector3 _extents = Vector3.one * 0.5f;
	[SerializeField]
	private Vector3 _right = Vector3.right;
	[SerializeField]
	private Vector3 _up = Vector3.up;
	[SerializeField]
	private Vector3 _forward = Vector3.forward;
	
	
	/**************************************************************
		PUBLIC METHODS
	***************************************************************/
	
	public BC_Prism Prism {
		get {
			// Builds a new prism on every read. TransformDirection ignores scale, so unit local
			// axes stay unit length, while extents are scaled componentwise by lossyScale.
			Transform trans = base.transform;
			Vector3 r = FixVec( trans.TransformDirection(_right) );
			Vector3 u = FixVec( trans.TransformDirection(_up) );
			Vector3 f = FixVec( trans.TransformDirection(_forward) );
			
			return new BC_Prism(
					base.transform.TransformPoint(_center),
					_extents.CompMul(base.transform.lossyScale),
					r, u, f
				);
		}
	}
	
	public override BC_Shape Shape {
		get {
			// The first read creates the cached prism; later reads return that same object until
			// ResetShape updates it.
			if(savedShape == null)
				savedShape = Prism;
			return savedShape;
		}
	}
	
	public override void ResetShape()
	{
		// Does nothing before Shape has been read once, because no cached prism exists yet.
		if(savedShape != null) {
			Transform trans = base.transform;
			Vector3 r = FixVec( trans.TransformDirection(_right) );
			Vector3 u = FixVec( trans.TransformDirection(_up) );
			Vector3 f = FixVec( trans.TransformDirection(_forward) );
			
			savedShape.Update(
					base.transform.TransformPoint(_center),
					_extents.CompMul(base.transform.lossyScale),
					r, u, f
				);
		}
	}
	
	// Snaps values close to 0, -1 or 1 to exactly those values
	private static float FixFloat(float x)
	{		
		// For example, 0.000004 becomes 0, 0.99995 becomes 1 and -0.99995 becomes -1, while 0.5
		// stays 0.5.
		if(Mathf.Abs(x) < 0.00001f) {
			return 0.0f;
		} else if (x < -0.9999f) {
			return -1;
		} else if (x > 0.9999f) {
			return 1;
		} else {
			return x;
		}
	}
	
	private static Vector3 FixVec(Vector3 X)
	{
		X.x = FixFloat(X.x);
		X.y = FixFloat(X.y);
		X.z = FixFloat(X.z);
		return X;
	}
	
	
	
	public static void DrawPrism(BC_Prism prism, Vector3 offset)
	{
		Vector3 v0 = prism.GetCorner(0) + offset;
		Vector3 v1 = prism.GetCorner(1) + offset;
		Vector3 v2 = prism.GetCorner(2) + offset;
		Vector3 v3 = prism.GetCorner(3) + offset;
		Vector3 v4 = prism.GetCorner(4) + offset;
		Vector3 v5 = prism.GetCorner(5) + offset;
		
		// Corners 0–2 and 3–5 form the two triangular ends; the last three lines join matching
		// corners.
		Gizmos.DrawLine(v0, v1);
		Gizmos.DrawLine(v1, v2);
		Gizmos.DrawLine(v2, v0);
		
		Gizmos.DrawLine(v3, v4);
		Gizmos.DrawLine(v4, v5);
		Gizmos.DrawLine(v5, v3);
		
		Gizmos.DrawLine(v0, v3);
		Gizmos.DrawLine(v1, v4);
		Gizmos.DrawLine(v2, v5);
	}
}
