using UnityEngine;

/// <summary>
/// Use this tag to mark a Tile object with no tile data.
/// </summary>
public class NoTileDataTag : MonoBehaviour {
}
