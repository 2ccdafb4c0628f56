/*
 * Picks an item by evaluating expressions and passes the chosen entry's result, or _fallback, to
 * SelectItem. With an index selector set, its integer result picks a _data slot directly.
 * Otherwise entries are tested in order and the first whose testIf is true wins. Selection is
 * wrapped by firing and then resetting an optional room event observer.
 */
using UnityEngine;

public class ItemSelector : ItemBase, IPreCompilable
{
	[System.Serializable]
	public class Data
	{
		public string testIf;
		public ItemBase result;
		public ExprVarHolderBase context;

		private CompiledExpression savedExpr;

		public bool Evaluate(Entity forEnt)
		{
			// Compiled on first use and cached, so later changes to testIf are not seen.
			if (savedExpr == null)
				savedExpr = ExpressionEvaluator.Compile(testIf);
			// An explicit context overrides the entity as the expression's variable source.
			IExprContext exprContext = this.context != null ? (IExprContext)this.context : forEnt;
			return savedExpr.BoolEvaluate(exprContext);
		}
	}

	[SerializeField] private Data[] _data;
	[SerializeField] private ExpressionHolder _indexSelector;
	[SerializeField] private ExprVarHolderBase _indexContext;
	[SerializeField] private RoomEventObserver _fireBeforeSelection;
	[SerializeField] private ItemBase _fallback;

	string[] IPreCompilable.GetAllExprs()
	{
		string[] exprs = new string[_data.Length];
		for (int i = 0; i < exprs.Length; i++)
			exprs[i] = _data[i].testIf;
		return exprs;
	}

	private Item GetItem(Entity forEnt)
	{
		if (_indexSelector != null)
		{
			IExprContext context = _indexContext != null ? _indexContext : (IExprContext)forEnt;
			int index = _indexSelector.Evaluate(context);
			// An index outside 0..Length-1, e.g. -1, or 3 with three entries, falls through to the
			// fallback.
			if (index >= 0 && index < _data.Length)
				return SelectItem(forEnt, _data[index].result);
		}
		else
		{
			for (int i = 0; i < _data.Length; i++)
			{
				if (_data[i].Evaluate(forEnt))
					return SelectItem(forEnt, _data[i].result);
			}
		}
		return SelectItem(forEnt, _fallback);
	}

	protected override Item DoSelectItem(Entity forEnt, ItemBase item)
	{
		if (_fireBeforeSelection != null)
			_fireBeforeSelection.FireOnFire(false);
		Item ret = GetItem(forEnt);
		if (_fireBeforeSelection != null)
			_fireBeforeSelection.FireOnReset();
		return ret;
	}
}
