/*
 * Forwards variable reads and writes to another holder, either assigned directly or found by
 * _realHolderName on first use.
 */
using UnityEngine;

public class ExprVarDelegate : ExprVarHolderBase
{
    [SerializeField]
    private ExprVarHolderBase _realHolder;
    [SerializeField]
    private string _realHolderName;

    private ExprVarHolderBase RealHolder {
        get {
            // The name lookup repeats on each access while no holder is found.
            if(_realHolder == null) {
                _realHolder = TransformUtility.GetByName<ExprVarHolderBase>(_realHolderName);
            }

            return _realHolder;
        }
    }

    public override int GetValue(string key)
    {
        ExprVarHolderBase holder = RealHolder;

        if(holder != null) {
            return holder.GetValue(key);
        }

        // With no holder, reads return 0 and SetValue does nothing.
        return 0;
    }

    public override void SetValue(string key, int value) {
        ExprVarHolderBase holder = RealHolder;

        if(holder != null) {
            holder.SetValue(key, value);
        }
    }
}
