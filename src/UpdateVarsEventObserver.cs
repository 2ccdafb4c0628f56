/*
 * Runs variable assignments from a data asset when the observed trigger or action fires. It uses
 * _data on activation or a slow fire and _unfireData on deactivation.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Update vars observer")]
public class UpdateVarsEventObserver : RoomEventObserver
{
    [SerializeField]
    UpdateVarsEventObserverData _data;
    [SerializeField]
    UpdateVarsEventObserverData _unfireData;
    [SerializeField]
    ExprVarHolderBase _target;
    [SerializeField]
    ExprVarHolderBase _testContext, _getContext;
    [SerializeField]
    bool _saveEntState;

    [SerializeField]
    bool _fireOnActivate = true;

    /// <summary>
    /// The context is _target when set, otherwise the triggerer, and only the triggerer path can
    /// save entity state. With no context but data present, a warning is logged.
    /// </summary>
    void UpdateVars(UpdateVarsEventObserverData data)
    {
        if (_target != null)
        {
            if (data != null)
                data.Execute(_target, _testContext, _getContext);
        }
        else if (Triggerer != null)
        {
            if (data != null)
            {
                data.Execute(Triggerer, _testContext, _getContext);

                if (_saveEntState)
                    Triggerer.SaveState();
            }
        }
        else if (data != null)
            Debug.LogWarning(name + " has no context to update vars for");
    }

    protected override void OnActivate(bool activate)
    {
        // With _fireOnActivate off, only slow fires update variables.
        if (_fireOnActivate)
        {
            if (activate)
                UpdateVars(_data);
            else UpdateVars(_unfireData);
        }
    }

    protected override void OnFire(bool fast)
    {
        if (!fast)
            UpdateVars(_data);
    }
}
