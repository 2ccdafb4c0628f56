/*
 * Static helpers for Unity vector math: component-wise max and min over three or four values,
 * component-wise multiply and divide, absolute value, a real-root quadratic solver, and a lookup
 * that climbs a transform's parent chain for a component.
 */
using UnityEngine;

namespace BC_Utils
{
	static public class Math
	{
		static public float Max(float a,float b,float c)
		{
			return Mathf.Max(Mathf.Max(a,b),c);
		}

		static public float Max(float a,float b,float c,float d)
		{
			return Mathf.Max(Mathf.Max(a,b),Mathf.Max(c,d));
		}

		static public float Min(float a,float b,float c)
		{
			return Mathf.Min(Mathf.Min(a,b),c);
		}

		static public float Min(float a,float b,float c,float d)
		{
			return Mathf.Min(Mathf.Min(a,b),Mathf.Min(c,d));
		}

		static public Vector3 Max(Vector3 A,Vector3 B,Vector3 C)
		{
			return new Vector3(Max(A.x,B.x,C.x),Max(A.y,B.y,C.y),Max(A.z,B.z,C.z) );
		}

		static public Vector3 Min(Vector3 A,Vector3 B,Vector3 C)
		{
			return new Vector3(Min(A.x,B.x,C.x),Min(A.y,B.y,C.y),Min(A.z,B.z,C.z) );
		}

		/// <summary>
		/// Declared with this, so it can also be called as A.CompMul(B).
		/// </summary>
		static public Vector3 CompMul(this Vector3 A,Vector3 B)
		{
			return new Vector3(A.x*B.x,A.y*B.y,A.z*B.z);
		}
		
		static public Vector3 CompDiv( Vector3 A,Vector3 B )
		{
			return new Vector3(A.x / B.x, A.y / B.y, A.z / B.z );
		}

		static public Vector3 AbsVec(Vector3 X)
		{
			return new Vector3(Mathf.Abs(X.x),Mathf.Abs(X.y),Mathf.Abs(X.z));
		}
		
		static public Vector3 Div(float x,Vector3 V)
		{
			return new Vector3(x/V.x,x/V.y,x/V.z);
		}
		
		/// <summary>
		/// Returns true only for two distinct real roots. A zero or negative discriminant returns
		/// false with both roots set to 0. E.g. a=1, b=-3, c=2 gives discriminant 1, inv 0.5, r1=1,
		/// r2=2.
		/// </summary>
		static public bool SolveQuadratic(float a,float b,float c,out float r1,out float r2)
		{
			float sqrtpart = b*b - 4*a*c;
			if( sqrtpart > 0 )
			{
				float sqrt = Mathf.Sqrt(sqrtpart);
				float inv = 1.0f/(2.0f*a);
				r1 = (-b - sqrt)*inv;
				r2 = (-b + sqrt)*inv;
				return true;
			}
			else
			{	
				r1 = r2 = 0;
				return false;
			}
		}
	}

	static public class Transforms
	{
		/// <summary>
		/// Checks root itself first, then each parent in turn, returning the nearest match or null.
		/// </summary>
		static public T FindInParents<T>(Transform root) where T : Component
		{
			for( Transform t = root; t != null; t = t.parent )
			{
				T child = t.GetComponent<T>();
				if( child != null )
					return child;
			}
			
			return null;
		}
	}
}
