/*
 * Draws a circle as gizmo line segments around P in the plane spanned by X and Y.
 */
using UnityEngine;

public static class GizmoUtility
{
	public static void DrawCircle( Vector3 P, float radius, Vector3 X, Vector3 Y, int steps=-1 )
	{
		if ( steps < 0 )
		{
			float circ = radius * 2f * Mathf.PI;
			// Derives the step count from the circumference, with a minimum of 16. Radius 1 gives
			// about 12 → 16 steps, and radius 10 gives 125 steps.
			steps = Mathf.Max( 16, (int)(circ*2f) );
		}
		float theta = Mathf.PI*2f / (float)steps;
		X *= radius;
		Y *= radius;
		var stP = P + X;
		for ( int i = 0; i < steps; i++ )
		{
			float ang = theta*(float)i;
			float s = Mathf.Sin(ang);
			float c = Mathf.Cos(ang);
			var nextP = P + (X*c) + (Y*s);
			Gizmos.DrawLine( stP, nextP );
			stP = nextP;
		}
		// Closes the loop from the last point back to the start.
		Gizmos.DrawLine( stP, P+X );
	}
}
