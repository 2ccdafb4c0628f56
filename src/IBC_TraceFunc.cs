/*
 * Callback handed each trace hit; its bool result goes back to the caller.
 */
using UnityEngine;

public interface IBC_TraceFunc
{
    bool HandleHit(BC_TraceHit hit);
}
