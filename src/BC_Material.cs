/*
 * Stores friction, bounce and dynamic-bounce values as an asset and exposes them as read-only
 * properties.
 */
using UnityEngine;

public class BC_Material: ScriptableObject {
	[SerializeField]
	private float _friction = 0.0f;
	[SerializeField]
	private float _bounce = 0.0f;
	[SerializeField]
	private float _dynBounce = 1.0f;

	public float Friction {
		get { return _friction; }
	}
	
	public float Bounce {
		get { return _bounce; }
	}
	
	public float DynBounce {
		get { return _dynBounce; }
	}
}
