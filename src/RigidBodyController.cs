using UnityEngine;

/// <summary>
/// Moves an object through the body on it: the game's BC_Body, or else the engine's Rigidbody.
/// SetVelocity replaces the body's velocity; MovePosition places the object directly.
/// </summary>
public class RigidBodyController : MonoBehaviour
{
	private BC_Body body;
	private Rigidbody rigid;

	void Awake()
	{
		body = GetComponent<BC_Body>();
		rigid = GetComponent<Rigidbody>();
	}

	public void SetVelocity(Vector3 velocity)
	{
		if (body != null)
		{
			body.Velocity = velocity;
		}
		else if (rigid != null)
		{
			rigid.velocity = velocity;
		}
	}

	public void MovePosition(Vector3 position)
	{
		transform.position = position;
	}
}
