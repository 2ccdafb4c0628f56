/*
 * Exposes a serialized reference to a preview GameObject, read-only at runtime.
 */
using UnityEngine;

public class TilePreview : MonoBehaviour
{
	[SerializeField]
	private GameObject _preview;

	public GameObject Preview
	{
		get
		{
			return _preview;
		}
	}
}
