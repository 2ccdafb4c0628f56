using UnityEngine;

/// <summary>
/// A way of walking that an entity can be switched to by name: how fast it goes and turns, and
/// the animations it plays standing and walking. The entity keeps pushed movers on a stack; the
/// top one is current, otherwise its default mover.
/// </summary>
public class Moveable : MonoBehaviour {
    [SerializeField]
    private string _moverName;
    [SerializeField]
    private float _speed = 4f;
    [SerializeField]
    private float _turnSpeed = 720f;
    [SerializeField]
    private string _moveAnim;
    [SerializeField]
    private string _idleAnim;

    public string MoverName { get { return _moverName; } }
    public float Speed { get { return _speed; } }
    public float TurnSpeed { get { return _turnSpeed; } }
    public string MoveAnim { get { return _moveAnim; } }
    public string IdleAnim { get { return _idleAnim; } }
}
