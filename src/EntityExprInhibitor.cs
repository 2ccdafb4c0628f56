/*
 * Decides whether to inhibit a trigger by evaluating an expression against a context: a fixed
 * variable holder if set, else the triggering entity, else an entity found by name. When a super
 * holder is set, its values shadow the context's for reads while writes still go to the context.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Inhibitors/Entity Expr Inhibitor")]
public class EntityExprInhibitor : RoomTriggerInhibitor
{
	protected override bool DoInhibitFire(RoomTrigger trigger)
	{
		if (_target != null) {
			return DoExecute(_target);
		}
		
		Entity ent = trigger.Triggerer ?? TransformUtility.GetByName<Entity>(_fallbackEntity);
		
		if (ent != null) {
			return DoExecute(ent);
		} else {
			Debug.LogWarning("No context for expression inhibitor " + name);
		}
		// With no context at all, firing is inhibited.
		return true;
	}
	
	bool DoExecute(IExprContext ctx)
	{
		if (_ctxSuper != null) {
			// The wrapper is created once and re-pointed at each new context instead of being
			// rebuilt on every check.
			if (savedSuper == null) {
				savedSuper = new SuperCtx(_ctxSuper, ctx);
			} else {
				savedSuper.SetupCtx(ctx);
			}
			
			return _data.Execute(savedSuper);
		}
		
		return _data.Execute(ctx);
	}

	[SerializeField]
	EntityExprInhibitorData _data;
	
	[SerializeField]
	string _fallbackEntity;
	
	[SerializeField]
	ExprVarHolderBase _target;
	
	[SerializeField]
	ExprVarHolder _ctxSuper;
	
	SuperCtx savedSuper;
	
	class SuperCtx : IExprContext
	{
		public SuperCtx(ExprVarHolder super, IExprContext ctx)
		{
			this.super = super;
			this.ctx = ctx;
		}
		
		int IExprContext.GetValue(string key)
		{
			// Keys the super holder has take priority; all others fall through to the wrapped
			// context.
			if (super.HasValue(key)) {
				return super.GetValue(key);
			}
			
			return ctx.GetValue(key);
		}
		
		void IExprContext.SetValue(string key, int value)
		{
			ctx.SetValue (key, value);
		}
		
		public void SetupCtx(IExprContext ctx)
		{
			this.ctx = ctx;
		}
		
		ExprVarHolder super;
		IExprContext ctx;
	}
}
