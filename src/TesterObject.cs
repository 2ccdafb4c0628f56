/*
 * Debug cube that draws red while Signal is true and blue otherwise. Awake adds a BC_ColliderAABB
 * that matches an existing BoxCollider. With _frameResetSignal set, Update clears the signal once
 * a whole Update-to-Update span passes without Signal being assigned.
 */
using UnityEngine;

public class TesterObject : MonoBehaviour
{

    [SerializeField]
    private bool _frameResetSignal = true;

    private bool sig;
    private bool gotSig;

    public bool Signal
    {
        get
        {
            return sig;
        }
        set
        {
            sig = value;
            gotSig = true;
        }
    }

    /// <summary>
    /// Only acts when there is a BoxCollider and no BC_ColliderAABB. Extents are half the size, so
    /// a size of (2, 4, 2) gives extents (1, 2, 1).
    /// </summary>
    private void Awake()
    {
        var bCol = GetComponent<BoxCollider>();
        var bcThing = GetComponent<BC_ColliderAABB>();

        if (bcThing == null && bCol != null)
        {

            bcThing = gameObject.AddComponent<BC_ColliderAABB>();
            bcThing.Extents = bCol.size * 0.5f;
            bcThing.Center = bCol.center;
        }

    }

    /// <summary>
    /// Trace: if Signal is set after Update in frame N, Update N+1 keeps it and clears gotSig, and
    /// Update N+2 drops it unless Signal was set again in between.
    /// </summary>
    private void Update()
    {
        if (_frameResetSignal)
        {
            if (!gotSig)
            {
                sig = false;
            }

            gotSig = false;
        }

    }

    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Signal ? Color.red : Color.blue;
        Gizmos.DrawCube(Vector3.zero, Vector3.one);
    }

}
