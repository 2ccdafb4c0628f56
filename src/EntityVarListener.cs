/*
 * Listens to the owner's variable changes while active and tells a subclass through MatchUpdate
 * whether a match holds. The match is the changed value equalling _targetValue, or
 * _targetExpression evaluating true when one is set.
 */
using UnityEngine;
public abstract class EntityVarListener : EntityComponent {

	[SerializeField]
    string _var;
    [SerializeField]
    int _targetValue;
    [SerializeField]
    ExpressionHolder _targetExpression;
    [SerializeField]
    bool _ignoreVarOnExpr;

    void VarUpdated(Entity ent, string name, int value){
        // With _ignoreVarOnExpr on and an expression set, every variable change re-evaluates the
        // expression, not only changes to _var.
        if(name == _var || (_ignoreVarOnExpr && _targetExpression != null)){
            if(_targetExpression != null){
                MatchUpdate(ent, name, _targetExpression.BoolEvaluate(ent));
            }else{
                MatchUpdate(ent, name, value == _targetValue);
            }
        }
    }

    public void SendUpdate() {
        VarUpdated(owner, _var, owner.GetStateVariable(_var));
    }

    protected abstract void MatchUpdate(Entity ent, string name, bool match);

    protected override void DoActivate() {
        owner.LocalEvents.VarSetListener += VarUpdated;
    }

    protected override void DoDeactivate() {
        owner.LocalEvents.VarSetListener -= VarUpdated;
    }
}
