using UnityEngine;

/// <summary>
/// Holds no code; it only tags an object through IColliderDependent.
/// </summary>
public class DebugTag : MonoBehaviour, IColliderDependent {
    //Debug tag only!
}
