/*
 * Fires or unfires based on expressions evaluated against a variable holder each time one of its
 * variables changes. While unfired only the fire expression is checked, and while fired only the
 * unfire one. Changes arriving before the trigger has an owner are dropped, except that
 * _fireOnStart defers one check to DoEnable.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Expr Trigger")]
public class ExprTrigger : RoomTrigger
{
	protected override void OnEnable()
	{
		base.OnEnable();
		
		if (_target != null) {
			_target.OnVarChange += ValueChanged;
		}
	}
	
	protected override void OnDisable()
	{
		if (_target != null) {
			_target.OnVarChange -= ValueChanged;
		}
		
		base.OnDisable();
	}
	
	protected override void DoEnable(RoomObject owner)
	{
		base.DoEnable(owner);
		
		if (checkWhenSetup) {
			checkWhenSetup = false;
			// The key and value passed here are not used; only the holder reaches the expressions.
			ValueChanged(_target, string.Empty, 0);
		}
	}
	
	void ValueChanged(ExprVarHolder holder, string key, int value)
	{
		if (owner == null) {
			if (_fireOnStart) {
				// Because ValueChanged gets called before ::RoomObject::OnEnabled
				checkWhenSetup = true;
			}
			return;
		}
		
		if (!IsFired) {
			if (_fireData != null && _fireData.Execute(holder)) {
				Fire();
			}
		} else if (_unfireData != null && _unfireData.Execute(holder)) {
			Unfire();
		}
	}
	
	[SerializeField]
	ExprVarHolder _target;
	
	[SerializeField]
	EntityExprInhibitorData _fireData;
	
	[SerializeField]
	EntityExprInhibitorData _unfireData;
	
	[SerializeField]
	bool _fireOnStart;
	
	bool checkWhenSetup;
}
