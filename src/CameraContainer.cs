using UnityEngine;

/// <summary>
/// Sits on the camera's root and runs the camera behaviours below it in their order, so that one
/// placing the camera runs before those that adjust it.
/// </summary>
public class CameraContainer : MonoBehaviour
{
	private CameraBehaviour[] behaviours;

	private void Awake()
	{
		behaviours = GetComponentsInChildren<CameraBehaviour>();
		for (int i = 0; i < behaviours.Length; i++)
			behaviours[i].SetOwner(this);
	}

	private void Update()
	{
		for (int i = 0; i < behaviours.Length; i++)
			behaviours[i].DoUpdate();
	}

	private void LateUpdate()
	{
		for (int i = 0; i < behaviours.Length; i++)
			behaviours[i].DoLateUpdate();
	}

	private void FixedUpdate()
	{
		for (int i = 0; i < behaviours.Length; i++)
			behaviours[i].DoFixedUpdate();
	}
}
