/*
 * Callback handed each overlap hit; its bool result goes back to the caller.
 */
using UnityEngine;

public interface IBC_OverlapFunc
{
    bool HandleHit(BC_OverlapHit hit);
}
