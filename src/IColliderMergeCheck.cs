/*
 * Decides whether the implementer can be merged with the given collider reference.
 */
using UnityEngine;

public interface IColliderMergeCheck
{
    bool CanMerge(ColliderReference b);
}
