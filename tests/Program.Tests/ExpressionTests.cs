/*
 * Compiles integer expressions with ExpressionEvaluator and evaluates them against variable
 * holders built as scene parts. The tests cover arithmetic, logic, functions, if-else chains,
 * saved variables, holders that forward to other holders, operator precedence and parser errors.
 * Holders come from Part with their fields set, and each test opens with TestScene.Fresh; the
 * saver test also uses the directory it returns.
 */
using System;
using UnityEngine;
using Xunit;
using static EntityScene;

[Collection("engine")]
public class ExpressionTests
{
	/// <summary>
	/// Builds one start value entry for a holder's _startValues array.
	/// </summary>
	static ExprVarHolder.Data Var(string name, int value) { return new ExprVarHolder.Data { name = name, value = value }; }

	/// <summary>A variable holder as a scene holds it: its fields set before it is enabled.</summary>
	static int Eval(string expr, IExprContext ctx) { return ExpressionEvaluator.Compile(expr).Evaluate(ctx); }

	[Fact]
	public void ExpressionsReadTheirVariablesFromAHolder()
	{
		TestScene.Fresh();
		var vars = Part<ExprVarHolder>("vars", "_startValues", new[] { Var("a", 1), Var("b", 3) });

		// With a=1 and b=3: 1+3*2 is 7; max(1,3)>2 is 1 but !3 is 0, so the && gives 0;
		// max(min(1,3),3) is 3; min(3,9)+max(1,2,1) is 3+2=5, which clamp to 0..5 keeps.
		Assert.Equal(7, Eval("a + b * 2", vars));
		Assert.Equal(0, Eval("max(a,3) > 2 && !b", vars));
		Assert.Equal(3, Eval("max(min(a,b),3)", vars));
		Assert.Equal(5, Eval("clamp(min(b, 9) + max(a, 2, 1), 0, 5)", vars));

		// The chain returns the result of the first entry whose test holds, else _valueExpr:
		// a=1,b=3 gives 300, a=2 meets the first test and gives 10, and b=4,a=0 meets neither and
		// gives 0.
		var chain = TestScene.Asset<IfElseExpressionHolder>("chain", "_valueExpr", "0", "_ifChain", new[] {
			new IfElseExpressionHolder.Data { testExpr = "a > 1", retExpr = "10" },
			new IfElseExpressionHolder.Data { testExpr = "b == 3", retExpr = "b * 100" } });
		Assert.Equal(300, chain.Evaluate(vars));
		vars.SetValue("a", 2);
		Assert.Equal(10, chain.Evaluate(vars));
		vars.SetValue("b", 4);
		vars.SetValue("a", 0);
		Assert.Equal(0, chain.Evaluate(vars));
	}

	[Fact]
	public void SetValueOnASavedHolderWritesItsSaverAndTheSavedValueWins()
	{
		string dir = TestScene.Fresh();
		var owner = TestScene.Saver(dir);

		// The holder reads and writes its values through the owner's saver at /local/dungeon.
		var vars = Part<ExprVarHolder>("vars", "_startValues", new[] { Var("keys", 1) }, "_saver", owner, "_savePath", "/local/dungeon");
		Assert.Equal(1, Eval("keys", vars));

		vars.SetValue("keys", 4);

		Assert.Equal(4, owner.GetSaver("/local/dungeon").LoadInt("keys"));
		// A second holder at the same path starts from the saved 4, not from its start value 1, so
		// keys+1 is 5.
		var again = Part<ExprVarHolder>("again", "_startValues", new[] { Var("keys", 1) }, "_saver", owner, "_savePath", "/local/dungeon");
		Assert.Equal(5, Eval("keys + 1", again));
	}

	[Fact]
	public void SelectorAndDelegateHoldersPassReadsAndWritesOn()
	{
		TestScene.Fresh();
		var first = Part<ExprVarHolder>("first", "_startValues", new[] { Var("hp", 10) });
		var second = Part<ExprVarHolder>("second", "_startValues", new[] { Var("hp", 20) });
		var fallback = Part<ExprVarHolder>("fallback", "_startValues", new[] { Var("hp", 99) });
		var mode = Part<ExprVarHolder>("mode", "_startValues", new[] { Var("slot", 1) });
		var pick = TestScene.Asset<ExpressionHolder>("pick", "_valueExpr", "slot");
		// The selector evaluates pick in mode's context and uses the result as an index into
		// _contexts, with a fallback when it is out of range: slot 1 picks second.
		var selector = Part<ExprVarSelector>("selector", "_selectorExpr", pick, "_selectorContext", mode,
			"_contexts", new ExprVarHolderBase[] { first, second }, "_fallback", fallback);
		// The delegate reaches its real holder through the object named selector and passes reads
		// and writes on to it.
		var byName = Part<ExprVarDelegate>("delegate", "_realHolderName", "selector");

		Assert.Equal(20, Eval("hp", byName));
		// The write goes through delegate and selector to second.
		byName.SetValue("hp", 21);
		Assert.Equal(21, second.GetValue("hp"));

		// Slot 5 has no context, so the fallback's 99 is read; slot 0 then reads first's 10.
		mode.SetValue("slot", 5);
		Assert.Equal(99, Eval("hp", byName));
		mode.SetValue("slot", 0);
		Assert.Equal(10, Eval("hp", selector));
	}

	[Fact]
	public void OperatorsFollowPrecedenceAndAssociativity()
	{
		TestScene.Fresh();
		var vars = Part<ExprVarHolder>("vars", "_startValues", new[] { Var("x", 7) });

		Assert.Equal(8, Eval("(1 + 3) * 2", vars));
		// Subtraction and division group to the left, (10-4)-3 is 3 and (20/5)/2 is 2; unary minus
		// and ! bind tighter than binary operators, so -3+(2*-2) is -7 and (!0)+1 is 2.
		Assert.Equal(3, Eval("10 - 4 - 3", vars));
		Assert.Equal(2, Eval("20 / 5 / 2", vars));
		Assert.Equal(-7, Eval("-3 + 2 * -2", vars));
		Assert.Equal(2, Eval("!0 + 1", vars));
		// && binds tighter than ||: (1 && 0) || 1 is 1.
		Assert.Equal(1, Eval("2 < 3 && 3 <= 2 || x >= 7", vars));
		Assert.Equal(1, Eval("x % 3 == 1 && x != 6", vars));
		// Both % and mod give a non-negative result: -7 mod 3 is 2, not the -1 of C#'s %; a zero
		// divisor gives back the left value, 7.
		Assert.Equal(2, Eval("-x % 3", vars));
		Assert.Equal(2, Eval("mod(-x, 3)", vars));
		Assert.Equal(7, Eval("mod(x, 0)", vars));
		// 7 - -7 is 14, which is not greater than 14, so the result is 0.
		Assert.Equal(0, Eval("x - -x > 14", vars));
		// The generated source reads variables through ctx.GetValue and brackets every operation
		// by precedence.
		Assert.Equal("(ctx.GetValue(\"x\")+(2*3))", ExpressionEvaluator.CompileToSource("x + 2 * 3").ToSource());
	}

	[Fact]
	public void MalformedExpressionsAreRefusedAsTheParserReports()
	{
		TestScene.Fresh();
		// Parser errors go to the log, and the capture reads them back.
		using (var log = new LogCapture())
		{
			Assert.Null(ExpressionParser.ParseExpr("a & b"));
			Assert.True(log.Has("Error: Unknown operator: &"));
			Assert.Null(ExpressionParser.ParseExpr("(a + b"));
			Assert.True(log.Has("Error: Mismatch parenthesis 2"));
			Assert.Null(ExpressionParser.ParseExpr("a + b)"));
			Assert.True(log.Has("Error: Mismatched parenthesis 1"));
			Assert.Null(ExpressionParser.ParseExpr("a, b"));
			Assert.True(log.Has("Error: Unexpected ,"));
			Assert.Null(ExpressionParser.ParseExpr("max(, 1)"));
		}
		// A name starting with an underscore is refused; an unknown function fails when compiling,
		// and division by zero fails only when evaluating, where no context is needed.
		Assert.Null(ExpressionParser.ParseExpr("_a + 1"));
		Assert.Equal("Undefined function 'pow'", Assert.Throws<Exception>(() => ExpressionEvaluator.Compile("pow(2, 3)")).Message);
		Assert.Throws<DivideByZeroException>(() => ExpressionEvaluator.Compile("1 / 0").Evaluate(null));
	}
}
