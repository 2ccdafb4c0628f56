using UnityEngine;

public struct BC_LineSegment
{
    public Vector3 P0;
    public Vector3 P1;

    public BC_LineSegment(Vector3 P0, Vector3 P1)
    {
        this.P0 = P0;
        this.P1 = P1;
    }
    
    /// <summary>
    /// Both endpoints are transformed as points, translation included.
    /// </summary>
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
	/// A sweep hit carries no point here, so point stays at zero.
	/// </summary>
	public BC_Collision(BC_Sweeps.SweepHit S)
	{
		normal = S.N;
		tcoll = S.t;
	}
}
