using UnityEngine;

/// <summary>
/// A room of a level; LevelRoot holds its rooms as children.
/// </summary>
public class LevelRoom : MonoBehaviour
{
}
