/*
 * Makes a room object hittable on _targetObj or on this object, reports the owner as the hit
 * target and passes hits to a HittableObjectData. The public methods forward disable tags and hit
 * listeners to that data, so other components can pause or observe hit handling.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Room Hittable")]
public class RoomHittable : RoomObjectComponent
{
    [SerializeField]
    GameObject _targetObj;

    HittableObjectData objectData = new HittableObjectData();

    protected override void DoEnable(RoomObject owner)
    {
        GameObject target = _targetObj != null ? _targetObj : gameObject;

        Hittable hittable = Hittable.MakeHittable(target, GetOwner, HandleHit);
        objectData.SetHittable(hittable);
    }

    Component GetOwner()
    {
        return owner;
    }

    public HitResult HandleHit(HitData data)
    {
        return objectData.HandleHit(ref data);
    }

    public HittableObjectData.DisableTag PushDisableTag()
    {
        return objectData.PushDisableTag();
    }

    public void RegisterListener(HittableObjectData.IHitListener listener)
    {
        objectData.RegisterListener(listener);
    }

    public void UnregisterListener(HittableObjectData.IHitListener listener)
    {
        objectData.UnregisterListener(listener);
    }
}
