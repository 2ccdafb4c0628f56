/*
 * Yes/no collision check, given the implementer's own collider and another collider.
 */
using UnityEngine;

public interface IBC_CollisionCheck
{
    bool CheckCollision(BC_Collider mine, BC_Collider other);
}
