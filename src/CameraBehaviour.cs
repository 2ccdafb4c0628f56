/*
 * Base class for camera components: subclasses override the empty Do* hooks and the optional Init,
 * SetRoom and GetConstrainedPos, whose default returns the target unchanged. Unity's Update,
 * LateUpdate and FixedUpdate forward to the hooks only while no CameraContainer owner is set.
 */
using UnityEngine;

public abstract class CameraBehaviour : MonoBehaviour {

    private CameraContainer owner;

    public void SetOwner(CameraContainer owner)
    {
        this.owner = owner;
    }

    public virtual void Init(GameObject prefab)
    {

    }

    public virtual Vector3 GetConstrainedPos(LevelRoom forRoom, Vector3 target)
    {
        return target;
    }

    public virtual void SetRoom(LevelRoom room)
    {

    }

    public virtual void DoUpdate()
    {

    }

    public virtual void DoLateUpdate()
    {

    }

    public virtual void DoFixedUpdate()
    {

    }

    void Update()
    {
        if (owner == null)
        {
            DoUpdate();
        }
    }

    void LateUpdate()
    {
        if (owner == null)
        {
            DoLateUpdate();
        }
    }

    void FixedUpdate()
    {
        if (owner == null)
        {
            DoFixedUpdate();
        }
    }

}
