/*
 * Finds a local minimum of a one-variable float function on [min, max] by Brent's method. Each
 * pass tries a parabola through the three best points x, w and v, falls back to a golden-section
 * step when the fit is unusable, and then narrows the bracket around the best point. The Golden
 * constant comes from the MathUtility part in MathUtility.cs.
 */
using UnityEngine;

using System;

/// <summary>
/// Math utility.Function.
/// </summary>
public static partial class MathUtility
{
	public delegate float FloatFunc(float t);

	/// <summary>
	/// Finds a local minimum of the function within [min, max] using Brent's method.
	/// </summary>
	public static float FindMinima(FloatFunc f, float min, float max, int max_iter)
	{
		const float tolerance = 1e-06f;

		float x, w, v;
		// All probes start at the upper bound. x is the best point so far, w the second best and v
		// the previous w, while delta and delta2 hold the last two step lengths.
		x = w = v = max;
		float fx = f(x);
		float fw = fx, fv = fx;
		float delta = 0, delta2 = 0;
		int count = max_iter;

		do
		{
			float mid = (min + max) / 2;
			float tol1 = tolerance * Mathf.Abs(x) + tolerance / 4;
			float tol2 = 2 * tol1;
			// Stops once the bracket is small around x. Otherwise max_iter caps the passes, and at
			// least one pass runs even when max_iter is 0.
			if (Mathf.Abs(x - mid) <= tol2 - (max - min) / 2)
				break;

			float u;
			if (Mathf.Abs(delta2) > tol1)
			{
				// try a parabolic fit
				float r = (x - w) * (fx - fv);
				float q = (x - v) * (fx - fw);
				float p = (x - v) * q - (x - w) * r;
				q = 2 * (q - r);
				if (q > 0) p = -p;
				q = Mathf.Abs(q);
				float td = delta2;
				delta2 = delta;

				// The parabolic step is rejected if it is not smaller than half the step before
				// last, or if it would land outside the bracket.
				if (Mathf.Abs(p) >= Mathf.Abs(q * td / 2) || p <= q * (min - x) || p >= q * (max - x))
				{
					// golden section step
					delta2 = x >= mid ? min - x : max - x;
					delta = Golden * delta2;
				}
				else
				{
					delta = p / q;
					u = x + delta;
					if (u - min < tol2 || max - u < tol2)
						delta = mid - x < 0 ? -Mathf.Abs(tol1) : Mathf.Abs(tol1);
				}
			}
			else
			{
				// golden section step
				delta2 = x >= mid ? min - x : max - x;
				delta = Golden * delta2;
			}

			u = Mathf.Abs(delta) >= tol1 ? x + delta : (delta > 0 ? x + Mathf.Abs(tol1) : x - Mathf.Abs(tol1));
			float fu = f(u);

			if (fu <= fx)
			{
				if (u >= x) min = x;
				else max = x;

				v = w;
				w = x;
				x = u;
				fv = fw;
				fw = fx;
				fx = fu;
			}
			else
			{
				if (u < x) min = u;
				else max = u;

				if (fu <= fw || w == x)
				{
					v = w;
					w = u;
					fv = fw;
					fw = fu;
				}
				else if (fu <= fv || v == x || v == w)
				{
					v = u;
					fv = fu;
				}
			}
		} while (--count > 0);

		return x;
	}
}
