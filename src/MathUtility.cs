/*
 * Gathers small math helpers: min/max range holders for random picks and clamping, component-wise
 * vector operations, a finite-difference curve slope, jittered grid point generation with random
 * sampling, and greedy path-length estimates over a point set. Apart from the Golden constant used
 * by FindMinima, they share no state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static partial class MathUtility
{
	private const float Golden = 0.381966f;	// use as golden = (3 - sqrt(5)) / 2

	[Serializable]
	public class IntRange
	{
		public int min;
		public int max;

		public IntRange() {}

		/// <summary>
		/// Unity's integer Random.Range excludes max, so GetRandom never returns max while Clamp
		/// can.
		/// </summary>
		public int GetRandom()					{ return UnityEngine.Random.Range(min, max); }
		public int Clamp(int v)					{ return Mathf.Clamp(v, min, max); }
	}

	[Serializable]
	public class FloatRange
	{
		public float min;
		public float max;

		public FloatRange() {}

		public float GetRandom()				{ return UnityEngine.Random.Range(min, max); }
		public float Clamp(float v)				{ return Mathf.Clamp(v, min, max); }
	}

	public static Vector3 CompMul(Vector3 A, Vector3 B)
	{
		return new Vector3(A.x * B.x, A.y * B.y, A.z * B.z);
	}
	public static Vector3 CompLerp(Vector3 A, Vector3 B, Vector3 T)
	{
		return new Vector3(A.x + (B.x - A.x) * T.x,
				           A.y + (B.y - A.y) * T.y,
				           A.z + (B.z - A.z) * T.z);
	}

	/// <summary>
	/// Components within 1e-07 of zero are returned unchanged instead of inverted, so (0, 2, 4)
	/// becomes (0, 0.5, 0.25).
	/// </summary>
	public static Vector3 InvVec(Vector3 V)
	{
		const float e = 1e-07f;
		if (Mathf.Abs(V.x) > e) V.x = 1 / V.x;
		if (Mathf.Abs(V.y) > e) V.y = 1 / V.y;
		if (Mathf.Abs(V.z) > e) V.z = 1 / V.z;
		return V;
	}

	/// <summary>
	/// Central difference over [t - h, t + h]; with the default h the two samples are 0.05 apart.
	/// </summary>
	public static float GetCurveTangent(AnimationCurve curve, float t, float h = 0.025f)
	{
		float x0 = curve.Evaluate(t-h), x2 = curve.Evaluate(t+h);
		return (x2 - x0) / (2 * h);
	}

	public static List<Vector2> GenerateGrid(Vector2 bounds, Vector2 gridSize)
	{
		// Cell counts use twice the cell size. Bounds (10, 10) with cell (1, 1) give 5 by 5 points
		// whose centres land at -4, -2, 0, 2 and 4 after the scale by 2 and the shift by half the
		// bounds. Each point is then jittered by up to half a cell.
		int w = (int)(bounds.x / (gridSize.x * 2));
		int h = (int)(bounds.y / (gridSize.y * 2));
		var set = new List<Vector2>();
		for (int i = 0; i < w; i++)
		{
			for (int j = 0; j < h; j++)
			{
				var v = new Vector2(i * gridSize.x + gridSize.x * 0.5f,
				                    j * gridSize.y + gridSize.y * 0.5f);
				v = v * 2 - bounds * 0.5f;
				Vector2 vr = v + new Vector2(UnityEngine.Random.Range(-gridSize.x, gridSize.x),
				                             UnityEngine.Random.Range(-gridSize.y, gridSize.y)) * 0.5f;
				set.Add(vr);
			}
		}
		return set;
	}

	public static List<Vector2> GetRandomPoints(int numPoints, List<Vector2> grid)
	{
		List<Vector2> set = new List<Vector2>();
		var idSet = new HashSet<int>();
		int num = Mathf.Min(grid.Count, numPoints);
		// Indices are redrawn until they are distinct, and num caps the count at the grid size so
		// the loop ends; an empty grid or numPoints of 0 or less yields an empty list.
		while (set.Count < num)
		{
			int id = 0;
			do
			{
				id = UnityEngine.Random.Range(0, grid.Count);
			} while (idSet.Contains(id));    
			set.Add(grid[id]);
			idSet.Add(id);
		}

		return set;
	}

	/// <summary>
	/// Greedy nearest-neighbour walk: from set[start] it repeatedly moves to the closest unvisited
	/// point and sums the distances. Squared lengths are compared and only rooted when added, and a
	/// single point gives 0.
	/// </summary>
	public static float GetShortPath(List<Vector2> set, int start)
	{
		float len = 0;
		Vector2 p = set[start];

		var remain = new HashSet<int>();
		for (int i = 0; i < set.Count; i++)
        {
        	if (i == start) continue;
        	remain.Add(i);
        }

        // find star point(short) index
        while (remain.Count > 0)
        {
        	float dist = -1;
		    int sp = -1;
		    foreach (var i in remain)
		    {
		    	Vector2 e = set[i];
		    	Vector2 pLen = p - e;
		    	float eLen = pLen.sqrMagnitude;
		    	if (sp < 0 || eLen < dist)
		    	{
		    		sp = i;
		    		dist = eLen;
		    	}
		    }
		    len += Mathf.Sqrt(dist);
			remain.Remove(sp);
			p = set[sp];
        }

		return len;
	}

	/// <summary>
	/// Tries each point as the start and keeps the shortest greedy walk; an empty list fails at
	/// set[0].
	/// </summary>
	public static float GetShortPath(List<Vector2> set)
	{
		float min = GetShortPath(set, 0);
		for (int i = 1; i < set.Count; i++)
		{
			float val = GetShortPath(set, i);
			if (val < min) min = val;
		}
		return min;
	}

	public static float GetLongPath(List<Vector2> set, int start)
	{
		float len = 0;
		Vector2 p = set[start];

		var remain = new HashSet<int>();
		for (int i = 0; i < set.Count; i++)
		{
			if (i == start) continue;
			remain.Add(i);
		}

		while (remain.Count > 0)
		{
			float dist = -1;
			float distOld = -1;
			int sp = -1, spOld = -1;
			foreach (var i in remain)
			{
				Vector2 e = set[i];
				Vector2 pLen = p - e;
				float eLen = pLen.sqrMagnitude;
				// spOld tracks the candidate that held the maximum just before the last
				// replacement in this scan, which is not necessarily the second farthest.
				if (sp < 0 || eLen > dist)
				{
					spOld = sp;
					sp = i;
					distOld = dist;
					dist = eLen;
				}
			}
			// Squared distances are compared, so 1.5 * 1.5 means the earlier candidate is taken
			// when its distance is under 1.5 times the farthest one.
			if (spOld >= 0 && distOld < dist * 1.5f * 1.5f)
			{
				sp = spOld;
				dist = distOld;
			}
			len += Mathf.Sqrt(dist);
			remain.Remove(sp);
			p = set[sp];
		}

		return len;
	}

	public static float GetLongPath(List<Vector2> set)
	{
		float min = GetLongPath(set, 0);
		float smin = -1;
		for (int i = 1; i < set.Count; i++)
		{
			float val = GetLongPath(set, i);
			if (val < min)
			{
				smin = min;
				min = val;
			}
		}
		// smin holds the minimum as it stood at the last improvement. If start 0 was never beaten,
		// smin stays -1 and the minimum is returned.
		return smin > 0 ? smin : min;
	}

	public static float SawWave(float t)
	{
		// Fractional part in [0, 1): -0.25 gives 0.75.
		return t - Mathf.Floor(t);
	}

	public static int WrapMod(int x, int m)
	{
		// C# % keeps the dividend's sign, so -1 % 5 is -1 and the fix-up returns 4.
		x = x % m;
		return x < 0 ? x + m : x;
	}
}
