/*
 * Forces the local scale to a fixed value in every LateUpdate, which overrides scale changes made
 * earlier in the frame.
 */
using UnityEngine;

public class LateTransformer : MonoBehaviour {

	[SerializeField]
	private Vector3 _scale = Vector3.one;

	private void LateUpdate()
	{
		transform.localScale = _scale;
	}
}
