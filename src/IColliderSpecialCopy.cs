/*
 * Collider-dependent copy that can refresh itself from an original and reset its transform.
 */
using UnityEngine;

public interface IColliderSpecialCopy : IColliderDependent
{
    void UpdateCopy(IColliderSpecialCopy original);
    void ResetTransform();
}
