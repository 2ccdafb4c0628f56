/*
 * Wraps one expression so callers can run it through a precompiled delegate when one was found, or
 * else by interpreting its opcode list; results are ints, and truth means greater than zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompiledExpression {
	List<ExpressionEvaluator.OpCode> ops;
	ExpressionEvaluator.CompiledFuncType compFunc;
	
	public CompiledExpression(List<ExpressionEvaluator.OpCode> ops, ExpressionEvaluator.CompiledFuncType compFunc = null) {
		this.ops = ops;
		this.compFunc = compFunc;
	}
	
	public int Evaluate(IExprContext ctx) {
		if (compFunc != null) return compFunc(ctx);
		return ExpressionEvaluator.Evaluate(ops, ctx);
	}
	
	public bool BoolEvaluate(IExprContext ctx) {
		if (compFunc != null) return compFunc(ctx) > 0;
		var v = ExpressionEvaluator.Evaluate(ops, ctx);
		return v > 0;
	}
	
	public string ToSource() {
		return ExpressionEvaluator.TestEvaluate(ops);
	}
}
