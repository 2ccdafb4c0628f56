/*
 * Evaluates each configured expression against the entity in array order and stores each result in
 * its named state variable. Expressions compile on first use and are cached, and they are also
 * exposed through IPreCompilable.
 */
using UnityEngine;
using System;

[AddComponentMenu("Ittle 2/NPC/State actions/Update values action")]
public class UpdateVarAction : AIAction, IPreCompilable {
	[Serializable]
	public class Expr {
		public string _var;
		public string _expr;

		private CompiledExpression realExpr;

		public void Evaluate(Entity forEntity) {
			if( realExpr == null ) {
				realExpr = ExpressionEvaluator.Compile(_expr);
			}
			forEntity.SetStateVariable(_var, realExpr.Evaluate(forEntity));
		}
	}

	[SerializeField]
	private Expr[] _exprs;


	string[] IPreCompilable.GetAllExprs() {
		string[] ss = new string[_exprs.Length];
		for( int i = 0; i < ss.Length; i++ ) {
			ss[i] = _exprs[i]._expr;
		}
		return ss;
	}


	public override ActionResult Execute (ActionData data) {
		for( int i = 0; i < _exprs.Length; i++ ) {
			_exprs[i].Evaluate(data.forEntity);
		}
		// Returns null, so the state data is unchanged.
		return null;
	}
}
