/*
 * Routes each activate, fire or reset to one of several other observers, picked by evaluating an
 * integer expression. The expression runs against the configured context or, if none is set, the
 * triggering entity. Its result indexes _realObservers; a result out of range, or having no
 * context at all, selects the fallback. The chosen observer gets this observer's triggerer before
 * it is fired.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Selective observer")]
public class SelectiveEventObserver : RoomEventObserver
{
	[SerializeField]
	private RoomEventObserver[] _realObservers;
	[SerializeField]
	private RoomEventObserver _fallback;
	[SerializeField]
	private ExpressionHolder _selectorExpr;
	[SerializeField]
	private ExprVarHolderBase _context;
	[SerializeField]
	private string _storeResultVar;
	[SerializeField]
	private ExprVarHolderBase _storeResultCtx;
	[SerializeField]
	private bool _fireOnDeactivate = true;
		
	private RoomEventObserver GetRealObserver()
	{
		IExprContext exprContext;
		if (this._context != null)
		{
			exprContext = this._context;
		}
		else
		{
			Entity triggerer = this.Triggerer;
			if (triggerer != null)
			{
				exprContext = this.Triggerer;
			}
			else
			{
				exprContext = null;
				Debug.LogWarning("No context for SelectiveEventObserver " + base.name, this);
			}
		}
		if (exprContext != null)
		{
			int num = this._selectorExpr.Evaluate(exprContext);
			// The raw result is stored even when it is out of range, in the store context if one
			// is given, otherwise in the evaluation context.
			if (!string.IsNullOrEmpty(this._storeResultVar))
			{
				IExprContext exprContext2;
				if (this._storeResultCtx != null)
				{
					IExprContext storeResultCtx = this._storeResultCtx;
					exprContext2 = storeResultCtx;
				}
				else
				{
					exprContext2 = exprContext;
				}
				IExprContext exprContext3 = exprContext2;
				exprContext3.SetValue(this._storeResultVar, num);
			}
			// E.g. with three observers, 2 picks the third, while -1 or 3 go to the fallback.
			if (num >= 0 && num < this._realObservers.Length)
			{
				return this._realObservers[num];
			}
		}
		return this._fallback;
	}
		
	protected override void OnActivate(bool activate)
	{
		RoomEventObserver realObserver = this.GetRealObserver();
		// With _fireOnDeactivate off, a deactivation is dropped, but the expression has already
		// run, so the result variable is still stored.
		if (realObserver != null && (activate || this._fireOnDeactivate))
		{
			realObserver.SetTriggerer(this.Triggerer, false);
			realObserver.FireOnActivate(activate);
		}
	}
		
	protected override void OnFire(bool fast)
	{
		RoomEventObserver realObserver = this.GetRealObserver();
		if (realObserver != null)
		{
			realObserver.SetTriggerer(this.Triggerer, false);
			realObserver.FireOnFire(fast);
		}
	}
		
	protected override void OnReset()
	{
		// Reset reaches every candidate and the fallback whatever the expression gives, since any
		// of them may have run earlier.
		for (int i = this._realObservers.Length - 1; i >= 0; i--)
		{
			if (this._realObservers[i] != null)
			{
				this._realObservers[i].FireOnReset();
			}
		}
		if (this._fallback != null)
		{
			this._fallback.FireOnReset();
		}
	}
}
