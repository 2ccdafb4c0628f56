/*
 * Sends this area's song, fade time and priority to any ChangeMusicObject found under a collider
 * that stays inside the trigger. Collider events are registered on wake and removed on destroy.
 */
using UnityEngine;

public class ChangeMusicArea : MonoBehaviour, IBC_CollisionEventListener, IBC_TriggerStayListener, IColliderDependent
{
    public static readonly float DefaultFade = 2.5f;

    [SerializeField]
    private MusicSong _song;
    [SerializeField]
    private float _fadeTime = -1;
    [SerializeField]
    private int _priority;
    private BC_Collider betterCollider;

    void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData col)
    {
        ChangeMusicObject comp = col.collider.GetComponentInChildren<ChangeMusicObject>();

        if (comp != null)
            comp.OnTriggerCollision(_song, fadeTime, _priority);
    }

    private float fadeTime
    {
        get { return _fadeTime < 0 ? DefaultFade : _fadeTime; }
    }

    private void Awake()
    {
        betterCollider = PhysicsUtility.RegisterColliderEvents(this.gameObject, this);
    }

    private void OnDestroy()
    {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }
}
