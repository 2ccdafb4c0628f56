/*
 * Each late update, predicts where a moving body will be after this frame's velocity step, tests a
 * box of _size offset by _center there against _layer, and fires the target room trigger on a hit.
 */
using UnityEngine;

public class EntityOverlapChecker : UpdateBehaviour, ILateUpdatable {

    [SerializeField]
    private BC_Body _body;
    [SerializeField]
    private RoomTrigger _target;
    [SerializeField]
    private Vector3 _size = Vector3.one;
    [SerializeField]
    private Vector3 _center = Vector3.zero;
    [SerializeField]
    private LayerMask _layer;

    #region ILateUpdatable implementation
    void ILateUpdatable.LateUpdateObject ()
    {
        if (_body != null)
        {
            Vector3 vel = _body.Velocity;

            // Skips bodies whose speed is below 0.001 (squared 1e-06).
            if (vel.sqrMagnitude > 1e-06f)
            {
                Vector3 pos = _body.transform.position + vel * Time.deltaTime + _center;

                bool result = PhysicsUtility.CheckBox (pos, _size, (int)_layer, false);

                if (result && _target != null)
                {
                    _target.Fire ();
                }
            }
        }
    }
    #endregion

    void Awake() {
        // Falls back to a body on the same object when none is assigned.
        if (_body == null) {
            _body = GetComponent<BC_Body> ();
        }
    }
}
