/*
 * Holds a tile size, serialized with a default of 1 and read-only.
 */
using UnityEngine;

public class TileData : MonoBehaviour
{
	[SerializeField]
	private float _tileSize = 1f;

	public float TileSize
	{
		get
		{
			return _tileSize;
		}
	}
}
