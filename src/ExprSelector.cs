/*
 * Chooses a state for an entity by testing an ordered list of expressions and taking the component
 * of the first true one, or a fallback if none match. The raw expression strings are also exposed
 * for precompiling.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/Selectors/Expression")]
public class ExprSelector : AIStateSelector, IPreCompilable
{
	[System.Serializable, AICompData]
	public class Data
	{
		[AICompField]
		public string expr;
		public AIComponent result;

		CompiledExpression realExpr;

		public AIComponent Evaluate(Entity forEntity)
		{
			// The expression is compiled on first use and cached on this entry.
			if ( realExpr == null )
			{
				realExpr = ExpressionEvaluator.Compile(expr);
			}

			if ( realExpr.BoolEvaluate(forEntity) )
			{
				return result;
			}
			else
			{
				return null;
			}
		}
	}

	[SerializeField]
	Data[] _exprs;

	[SerializeField]
	AIComponent _fallback;

	string[] IPreCompilable.GetAllExprs()
	{
		string[] retVal = new string[_exprs.Length];
		for ( int i = 0; i < retVal.Length; i++ )
		{
			retVal[i] = _exprs[i].expr;
		}

		return retVal;
	}

	public override AIState SelectState(Entity forEnt)
	{
		for ( int i = 0; i < _exprs.Length; i++ )
		{
			AIComponent comp = _exprs[i].Evaluate(forEnt);
			if ( comp != null )
			{
				// The first matching entry wins, so list order sets priority.
				return SelectStateComponent(comp, forEnt);
			}
		}

		return SelectStateComponent(_fallback, forEnt);
	}
}
