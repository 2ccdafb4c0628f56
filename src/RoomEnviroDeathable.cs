/*
 * Lets a room object die from an environmental cause in one of several modes. HandleDeath picks
 * the data for the mode, starts that mode's transform updater on the target and plays the start
 * effect. UpdateObject then steps the updater until it reports completion. Died plays the end
 * effect, sends the local event, runs the action and deactivates the owner. Deactivating the room
 * clears any pending death.
 */
using UnityEngine;

public class RoomEnviroDeathable : RoomObjectComponent, IEnvirodeathable, IBaseUpdateable, IUpdatable
{
    [SerializeField]
    RoomEnviroDeathData _data;
    [SerializeField]
    Transform _targetTransform;

    Envirodeathable deathable;

    RoomEnviroDeathData.Data currModeData;
    TransformUpdater.Updater transformerCtx;

    Component IEnvirodeathable.DeathTarget
    {
        get { return owner; }
    }

    bool IEnvirodeathable.HandleDeath(Envirodeathable.DeathData data)
    {
        if (_data == null)
            return false;

        // Returning false for an unknown mode or missing data leaves the death unhandled by this
        // component.
        RoomEnviroDeathData.Data mode = _data.GetDataForMode(data.mode);

        if (mode == null)
            return false;

        currModeData = mode;

        Transform target = _targetTransform != null ? _targetTransform : owner.transform;

        if (mode.transformer != null)
            transformerCtx = mode.transformer.MakeUpdater(target);

        EffectFactory.Instance.PlayQuickEffect(mode.startEffect, target.position, target.forward, null);

        return true;
    }

    void IUpdatable.UpdateObject()
    {
        if (currModeData == null)
            return;

        // A mode without a transformer completes on the next update call, so Died runs right after
        // HandleDeath.
        if (transformerCtx == null || transformerCtx.Update())
        {
            Died();
        }
    }

    public Envirodeathable.CancelTag PushCanceller(string mode = null)
    {
        return deathable.PushCanceller(mode);
    }

    protected override void DoEnable(RoomObject owner)
    {
        deathable = Envirodeathable.MakeDeathable(owner.gameObject, this);
    }

    protected override void DoDeactivate(LevelRoom room)
    {
        currModeData = null;
        transformerCtx = null;
    }

    void Died()
    {
        EffectFactory.Instance.PlayQuickEffect(currModeData.endEffect, owner.transform.position, owner.transform.forward, null);

        if (!string.IsNullOrEmpty(currModeData.localEvent))
            owner.SendLocalEvent(currModeData.localEvent, null);

        if (currModeData.action != null)
        {
            GameAction.ActionData data = new GameAction.ActionData(owner.transform.position, 1, null, owner);
            currModeData.action.Execute(data);
        }

        owner.Deactivate();

        if (_targetTransform != null)
            _targetTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// True from HandleDeath until deactivation, but only for modes that have a transformer.
    /// </summary>
    public bool IsDying
    {
        get { return transformerCtx != null; }
    }
}
