/*
 * Runs the actions whose expressions pass, as an if/else chain, and merges their results the same
 * way as a group action.
 */
using UnityEngine;
using System;

[AddComponentMenu("Ittle 2/NPC/State actions/Selective group action")]
public class SelectiveGroupAction : AIAction, IPreCompilable {
	[Serializable, AICompData]
	public class Data {
		[AICompField]
		public string _if; // evaluated as expressions now
		public AIAction _result;
		public bool _else;
		
		public bool Evaluate( Entity forEntity, bool lastTrue ) {
			// An else entry is skipped when an earlier entry in its chain ran; otherwise its own
			// expression still decides.
			if( _else && lastTrue ) {
				return false;
			}
			// The expression is compiled on first use and cached.
			if( realExpr == null ) {
				realExpr = ExpressionEvaluator.Compile(_if);
			}
			return realExpr.BoolEvaluate(forEntity);
		}


		private CompiledExpression realExpr;
	}

	[SerializeField]
	private Data[] _actions;


	string[] IPreCompilable.GetAllExprs() {
		string[] ss = new string[_actions.Length];
		for( int i = 0; i < ss.Length; i++ ) {
			ss[i] = _actions[i]._if;
		}
		return ss;
	}

	public override AIAction.ActionResult Execute (AIAction.ActionData data) {
		AIAction.ActionResult ret = null;
		bool stop = false;
		bool lastTrue = false;
		for( int i = 0; i < _actions.Length; i++ ) {
			// Example with entries if A, else B, else C: if A is false and B is true, B runs and C
			// is skipped; if A is true, both are skipped. A failing else entry leaves lastTrue
			// unchanged.
			if( _actions[i].Evaluate(data.forEntity, lastTrue) ) {
				lastTrue = true;
				AIAction.ActionResult rs = _actions[i]._result.Execute(data);
				if( rs != null ) {
					stop |= rs.stop;
					if( ret == null ) {
						ret = new AIAction.ActionResult();
					}
					ret.stateData = AIState.StateData.Combine(ret.stateData, rs.stateData);
					ret.stop = stop;
				}
			} else if( !_actions[i]._else ) {
				// if the expression didn't pass and this one isn't an else
				// then the last one should not be true
				lastTrue = false;
			}
		}
		return ret;
	}
}
