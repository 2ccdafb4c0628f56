/*
 * Moves this object along rail pieces by advancing _t by _speed times frame time, facing the
 * direction of travel. When UpdateOnRail returns false, _t is pinned to 0 or 1 by direction,
 * _speed flips and the earlier piece is restored. Gizmos show the live pose in play mode and the
 * rail pose at _t otherwise.
 */
using UnityEngine;

public class RailTester : MonoBehaviour {
    [SerializeField]
    RailPiece _rail;
    [SerializeField]
    float _t;
	[SerializeField]
    float _speed;

	void Update () {
        // Kept because _rail is passed by reference and may be replaced even on a failed update.
        RailPiece temp = _rail;
        if (RailPiece.UpdateOnRail(ref _rail, _t, _t + _speed * Time.deltaTime, out Vector3 pos, out Vector3 fd, out _t)) {
            transform.position = pos;
            if (_speed < 0f) {
                fd = -fd;
            }
            transform.localRotation = Quaternion.LookRotation(fd, Vector3.up);
        }
        else {
            if (_speed < 0f) {
                _t = 0f;
            }
            else {
                _t = 1f;
            }
            _speed *= -1f;
            _rail = temp;
        }
    }

    private void OnDrawGizmos() {
        if(Application.isPlaying) {
            Gizmos.color = Color.green;
            Vector3 p = transform.position;
            Gizmos.DrawSphere(p, .15f);
            Gizmos.DrawLine(p, p + transform.forward * .25f);
        }
        else if(_rail != null) {
            Vector3 pos, fd, rt;
            _rail.GetVectorsAtTime(_t, out pos, out fd, out rt);

            Gizmos.color = Color.green;
            Gizmos.DrawSphere(pos, .15f);
            Gizmos.DrawLine(pos, pos + fd * .25f);
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(pos, pos + rt);
        }
    }
}
