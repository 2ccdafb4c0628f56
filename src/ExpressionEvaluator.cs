/*
 * Turns a parsed postfix operation list into opcode objects that either run on an int stack or
 * emit equivalent C# source text. Each opcode pops its operands and pushes a result, so the list
 * must be in postfix order: for "x - 3" it is x, 3, SubOp. Booleans live on the stack as 1 or 0,
 * and any value above zero counts as true. Compile first asks ExpressionPrecompiles for a
 * generated delegate keyed by the space-stripped source, and otherwise falls back to interpreting
 * the opcodes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class ExpressionEvaluator {
	/// <summary>
	/// Integer operand stack for interpretation; the Bool helpers store true as 1 and read anything
	/// above zero as true, so -1 pops as false.
	/// </summary>
	public class ExprStack {
		private Stack<int> realStack = new Stack<int>();
		
		public ExprStack() {}
		
		public int Pop() { return realStack.Pop(); }
		public void Push(int v) { realStack.Push(v); }
		
		public bool BoolPop() { return realStack.Pop() > 0; }
		public void BoolPush(bool b) { realStack.Push(b ? 1 : 0); }
	}
	
	/// <summary>
	/// Operand stack of C# source fragments used by GenerateCode, each flagged as boolean or
	/// integer so operators can insert the right conversion.
	/// </summary>
	public class SymbolStack {
		public struct Value {
			public string str;
			public bool isBool;
			
			public Value(string str, bool isBool) { this.str = str; this.isBool = isBool; }
		}
		
		private Stack<Value> realStack = new Stack<Value>();
		
		public SymbolStack() {}
		
		public Value Pop() { return realStack.Pop(); }
		public void Push(string v) { realStack.Push(new Value(v, false)); }
		public void Push(string v, bool isBool) { realStack.Push(new Value(v, isBool)); }
	}
	
	/// <summary>
	/// Every opcode supports both interpretation and source generation, and the two paths must push
	/// the same number of results.
	/// </summary>
	public abstract class OpCode {
		public abstract void Execute(IExprContext ctx, ExprStack stack);
		public abstract void GenerateCode(SymbolStack stack);
	}
	
	public class ValueOp : OpCode {
		private int data;
		
		public ValueOp(int data) {
			this.data = data;
		}
		
		public override void Execute(IExprContext ctx, ExprStack stack) {
			stack.Push(data);
		}
		
		public override void GenerateCode(SymbolStack stack) {
			stack.Push(data.ToString());
		}
	}
	
	public class VarOp : OpCode {
		private string varName;
		
		public VarOp(string varName) {
			this.varName = varName;
		}
		
		public override void Execute(IExprContext ctx, ExprStack stack) {
			stack.Push(ctx.GetValue(varName));
		}
		
		public override void GenerateCode(SymbolStack stack) {
			stack.Push("ctx.GetValue(\"" + varName + "\")");
		}
	}
	
	/// <summary>
	/// Base for integer-valued binary operators: boolean operands become 1 or 0 first, and since
	/// the first pop is the right operand, DoGenerateCode receives left then right.
	/// </summary>
	public abstract class BinaryOpCode : OpCode {
		public virtual bool GeneratedIsBool() { return false; }
		public abstract string DoGenerateCode(string a, string b);
		
		public override void GenerateCode(SymbolStack stack) {
			var a = stack.Pop();
			var b = stack.Pop();
			if (a.isBool) a.str = BoolToInt(a.str);
			if (b.isBool) b.str = BoolToInt(b.str);
			stack.Push("(" + DoGenerateCode(b.str, a.str) + ")", GeneratedIsBool());
		}
	}
	
	/// <summary>
	/// Base for logical binary operators: integer operands become a greater-than-zero test, and the
	/// result is flagged boolean so later integer uses wrap it back to 1 or 0.
	/// </summary>
	public abstract class BinaryBoolOpCode : OpCode {
		public abstract string DoGenerateCode(string a, string b);
		
		public override void GenerateCode(SymbolStack stack) {
			var a = stack.Pop();
			var b = stack.Pop();
			if (!a.isBool) a.str = IntToBool(a.str);
			if (!b.isBool) b.str = IntToBool(b.str);
			var str = "(" + DoGenerateCode(b.str, a.str) + ")";
			stack.Push(str, true);
		}
	}
	
	/// <summary>
	/// Unary integer operator; a boolean operand is first mapped to 1 or 0.
	/// </summary>
	public abstract class UnaryOpCode : OpCode {
		public abstract string DoGenerateCode(string a);
		
		public override void GenerateCode(SymbolStack stack) {
			var a = stack.Pop();
			if (a.isBool) a.str = BoolToInt(a.str);
			stack.Push("(" + DoGenerateCode(a.str) + ")");
		}
	}
	
	/// <summary>
	/// Unary logical operator; an integer operand is first tested against zero, so NotOp on 5
	/// generates (!((5)&gt;0)).
	/// </summary>
	public abstract class UnaryBoolOpCode : OpCode {
		public abstract string DoGenerateCode(string a);
		
		public override void GenerateCode(SymbolStack stack) {
			var a = stack.Pop();
			if (!a.isBool) a.str = IntToBool(a.str);
			var str = "(" + DoGenerateCode(a.str) + ")";
			stack.Push(str, true);
		}
	}
	
	public class AddOp : BinaryOpCode {
		public static readonly AddOp Instance = new AddOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			// The first pop is the right operand: with 7 then 2 pushed, a is 2 and b is 7, giving
			// 9; every binary opcode below keeps this order.
			int a = stack.Pop();
			int b = stack.Pop();
			stack.Push(b + a);
		}
		public override string DoGenerateCode(string a, string b) { return a + "+" + b; }
	}
	
	public class SubOp : BinaryOpCode {
		public static readonly SubOp Instance = new SubOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.Push(b - a);
		}
		public override string DoGenerateCode(string a, string b) { return a + "-" + b; }
	}
	
	public class MulOp : BinaryOpCode {
		public static readonly MulOp Instance = new MulOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.Push(b * a);
		}
		public override string DoGenerateCode(string a, string b) { return a + "*" + b; }
	}
	
	public class DivOp : BinaryOpCode {
		public static readonly DivOp Instance = new DivOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.Push(b / a);
		}
		public override string DoGenerateCode(string a, string b) { return a + "/" + b; }
	}
	
	public class ModOp : BinaryOpCode {
		public static readonly ModOp Instance = new ModOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			// C# % keeps the dividend's sign, so a negative remainder gets the divisor added: -7
			// mod 3 gives -1, then 3 + -1 = 2.
			int g = (b % a);
			if (g < 0) g = a + g;
			stack.Push(g);
		}
		/// <summary>
		/// Generated code calls the Mod helper that ModFunc writes, which applies the same sign
		/// correction.
		/// </summary>
		public override string DoGenerateCode(string a, string b) { return "Mod(" + a + "," + b + ")"; }
	}
	
	public class NegateOp : UnaryOpCode {
		public static readonly NegateOp Instance = new NegateOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			stack.Push(-a);
		}
		public override string DoGenerateCode(string a) { return "-" + a; }
	}
	
	public class NotOp : UnaryBoolOpCode {
		public static readonly NotOp Instance = new NotOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			bool a = stack.BoolPop();
			stack.BoolPush(!a);
		}
		public override string DoGenerateCode(string a) { return "!" + a; }
	}
	
	public class AndOp : BinaryBoolOpCode {
		public static readonly AndOp Instance = new AndOp();
		/// <summary>
		/// Both operands were already evaluated and pushed before this runs, so neither side is
		/// skipped when the other decides the result.
		/// </summary>
		public override void Execute(IExprContext ctx, ExprStack stack) {
			bool a = stack.BoolPop();
			bool b = stack.BoolPop();
			stack.BoolPush(b && a);
		}
		public override string DoGenerateCode(string a, string b) {
			return a + " && " + b;
		}
	}
	
	public class OrOp : BinaryBoolOpCode {
		public static readonly OrOp Instance = new OrOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			bool a = stack.BoolPop();
			bool b = stack.BoolPop();
			stack.BoolPush(b || a);
		}
		public override string DoGenerateCode(string a, string b) {
			return a + " || " + b;
		}
	}
	
	/// <summary>
	/// Comparisons take integer operands but produce a boolean, which GeneratedIsBool reports so
	/// the generated result is flagged.
	/// </summary>
	public abstract class BinaryCompOpCode : BinaryOpCode {
		public override bool GeneratedIsBool() { return true; }
	}
	
	public class EqOp : BinaryCompOpCode {
		public static readonly EqOp Instance = new EqOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b == a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " == " + b; }
	}
	
	public class NEqOp : BinaryCompOpCode {
		public static readonly NEqOp Instance = new NEqOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b != a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " != " + b; }
	}
	
	public class LtOp : BinaryCompOpCode {
		public static readonly LtOp Instance = new LtOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b < a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " < " + b; }
	}
	
	public class LtEqOp : BinaryCompOpCode {
		public static readonly LtEqOp Instance = new LtEqOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b <= a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " <= " + b; }
	}
	
	public class GtOp : BinaryCompOpCode {
		public static readonly GtOp Instance = new GtOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b > a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " > " + b; }
	}
	
	public class GtEqOp : BinaryCompOpCode {
		public static readonly GtEqOp Instance = new GtEqOp();
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int a = stack.Pop();
			int b = stack.Pop();
			stack.BoolPush(b >= a);
		}
		public override string DoGenerateCode(string a, string b) { return a + " >= " + b; }
	}
	
	/// <summary>
	/// Calls a registered function with the fixed argument count the parser supplied.
	/// </summary>
	public class CallOp : OpCode {
		private Func func;
		private int argc;
		
		public CallOp(Func func, int argc) {
			this.func = func;
			this.argc = argc;
		}
		
		public override void Execute(IExprContext ctx, ExprStack stack) {
			int[] args = new int[argc];
			// Pops in reverse so args keeps source order: for clamp(5,0,10) the pops return 10, 0,
			// 5 and fill slots 2, 1, 0.
			for (int i = 0; i < argc; ++i) args[argc - i - 1] = stack.Pop();
			stack.Push(func.Call(args));
		}
		
		public override void GenerateCode(SymbolStack stack) {
			// The helper name may depend on the argument count, as RandFunc returns a different
			// name for each arity.
			string basesrc = func.GetFuncName(argc) + "(";
			string[] argsr = new string[argc];
			for (int i = 0; i < argc; ++i) {
				var val = stack.Pop();
				if (val.isBool) val.str = BoolToInt(val.str);
				argsr[argc - i - 1] = val.str;
			}
			for (int i = 0; i < argc; ++i) {
				basesrc += argsr[i];
				if (i + 1 < argc) basesrc += ',';
			}
			basesrc += ")";
			stack.Push(basesrc);
		}
	}
	
	/// <summary>
	/// A callable built-in: Call runs it on evaluated arguments, GetFuncName gives the helper name
	/// used in generated source, and WriteFuncBodies writes those helpers.
	/// </summary>
	public abstract class Func {
		public abstract int Call(int[] args);
		public abstract string GetFuncName(int argc);
		public abstract void WriteFuncBodies(System.IO.StreamWriter stream);
	}
	
	public class RandFunc : Func {
		public override int Call(int[] args) {
			// Two or more arguments pick from [args[0], args[1]) and ignore the rest; one argument
			// picks from [0, args[0]); none scales Random.value by 1000000000 and floors it.
			if (args.Length > 1) return UnityEngine.Random.Range(args[0], args[1]);
			else if (args.Length == 1) return UnityEngine.Random.Range(0, args[0]);
			else return Mathf.FloorToInt(UnityEngine.Random.value * 1000000000);
		}
		public override string GetFuncName(int argc) {
			if (argc > 1) return "RandRange";
			else if (argc == 1) return "RandLen";
			else return "RandVal";
		}
		public override void WriteFuncBodies(System.IO.StreamWriter stream) {
			stream.WriteLine("static int RandRange(int a,int b) { return Random.Range(a,b); }");
			stream.WriteLine("static int RandLen(int a) { return Random.Range(0, a); }");
			stream.WriteLine("static int RandVal() { return Mathf.FloorToInt(Random.value * 1000000000); }");
		}
	}
	
	public class MaxFunc : Func {
		public override int Call(int[] args) {
			// When interpreted, the params overload takes the maximum over every argument passed.
			return UnityEngine.Mathf.Max(args);
		}
		public override string GetFuncName(int argc) {
			return "Max";
		}
		public override void WriteFuncBodies(System.IO.StreamWriter stream) {
			stream.WriteLine("static int Max(int a,int b) { return Mathf.Max(a,b); }");
		}
	}
	
	public class MinFunc : Func {
		public override int Call(int[] args) {
			return UnityEngine.Mathf.Min(args);
		}
		public override string GetFuncName(int argc) {
			return "Min";
		}
		public override void WriteFuncBodies(System.IO.StreamWriter stream) {
			stream.WriteLine("static int Min(int a,int b) { return Mathf.Min(a,b); }");
		}
	}
	
	public class ClampFunc : Func {
		public override int Call(int[] args) {
			// Argument order is value, minimum, maximum, matching the generated helper.
			return Mathf.Clamp(args[0], args[1], args[2]);
		}
		public override string GetFuncName(int argc) {
			return "Clamp";
		}
		public override void WriteFuncBodies(System.IO.StreamWriter stream) {
			stream.WriteLine("static int Clamp(int v,int a,int b) { return Mathf.Clamp(v,a,b); }");
		}
	}
	
	public class ModFunc : Func {
		public override int Call(int[] args) {
			// With fewer than two arguments or a zero divisor the result is the largest argument
			// instead of a remainder, so mod(5,0) gives 5; otherwise the sign is corrected as in
			// ModOp.
			if (args.Length < 2 || args[1] == 0) return Mathf.Max(args);
			int v = args[0] % args[1];
			return (v < 0) ? (args[1] + v) : v;
		}
		public override string GetFuncName(int argc) {
			return "Mod";
		}
		public override void WriteFuncBodies(System.IO.StreamWriter stream) {
			stream.WriteLine("static int Mod(int a,int b) { var v = a % b; return ((v < 0) ? (b + v) : v); }");
		}
	}
	
	static Dictionary<string, Func> savedFuncs;
	/// <summary>
	/// Built lazily on first use; the keys are the names expressions call, and any other name makes
	/// MakeOpCode throw.
	/// </summary>
	static Dictionary<string, Func> Functions {
		get {
			if (savedFuncs == null) {
				savedFuncs = new Dictionary<string, Func>();
				
				savedFuncs.Add("rand", new RandFunc());
				savedFuncs.Add("max", new MaxFunc());
				savedFuncs.Add("min", new MinFunc());
				savedFuncs.Add("clamp", new ClampFunc());
				savedFuncs.Add("mod", new ModFunc());
			}
			return savedFuncs;
		}
	}
	
	/// <summary>
	/// Wraps a boolean fragment as 1 or 0 where an integer is needed.
	/// </summary>
	static string BoolToInt(string expr) {
		return "((" + expr + ")?1:0)";
	}
	
	/// <summary>
	/// Wraps an integer fragment as a greater-than-zero test, matching ExprStack.BoolPop.
	/// </summary>
	static string IntToBool(string expr) {
		return "((" + expr + ")>0)";
	}
	
	/// <summary>
	/// Writes each registered function's helpers under a comment naming its key, followed by a
	/// blank line, for inclusion in generated source.
	/// </summary>
	public static void WriteAllFunctions(System.IO.StreamWriter stream) {
		foreach (var func in Functions) {
			stream.WriteLine("// " + func.Key);
			func.Value.WriteFuncBodies(stream);
			stream.WriteLine(string.Empty);
		}
	}
	
	/// <summary>
	/// Only spaces are removed, so "a + 1" and "a+1" share one precompiled id.
	/// </summary>
	public static string IdForExpression(string expr) {
		return expr.Replace(" ", string.Empty);
	}
	
	/// <summary>
	/// Runs GenerateCode over the opcodes instead of executing them and returns the resulting C#
	/// expression, converted to an int if it ends boolean; an empty list returns null. For x &gt; 1
	/// this yields (((ctx.GetValue("x") &gt; 1))?1:0).
	/// </summary>
	public static string TestEvaluate(List<OpCode> expr) {
		if (expr.Count > 0) {
			var stack = new SymbolStack();
			for (int i = 0; i < expr.Count; ++i) {
				expr[i].GenerateCode(stack);
			}
			var v = stack.Pop();
			if (v.isBool) return BoolToInt(v.str);
			else return v.str;
		}
		return null;
	}
	
	static Dictionary<string, int> cm;
	/// <summary>
	/// Executes every opcode on a fresh stack and returns what is left on top; an empty list leaves
	/// nothing to pop, and Stack.Pop then throws.
	/// </summary>
	public static int Evaluate(List<OpCode> expr, IExprContext ctx) {
		var stack = new ExprStack();
		for (int i = 0; i < expr.Count; ++i) {
			expr[i].Execute(ctx, stack);
		}
		return stack.Pop();
	}
	
	/// <summary>
	/// Operations that MakeOpCode maps to null, such as an unrecognised operator symbol, are left
	/// out of the result.
	/// </summary>
	public static List<OpCode> TransformOps(List<ExpressionParser.Operation> ops) {
		var ret = new List<OpCode>();
		for (int i = 0; i < ops.Count; ++i) {
			var op = ops[i];
			var code = MakeOpCode(op);
			if (code != null) {
				ret.Add(code);
			}
		}
		return ret;
	}
	
	public delegate int CompiledFuncType(IExprContext ctx);
	
	public static CompiledExpression CompileOps(List<ExpressionParser.Operation> ops) {
		return new CompiledExpression(TransformOps(ops), null);
	}
	
	/// <summary>
	/// Always builds an interpreted expression from the parsed opcodes, without the precompiled
	/// lookup that Compile does.
	/// </summary>
	public static CompiledExpression CompileToSource(string expr) {
		return CompileOps(ExpressionParser.ParseExpr(expr));
	}
	
	/// <summary>
	/// A precompiled delegate, when found, is used alone with no opcode list; otherwise the source
	/// is parsed and interpreted, with f still null.
	/// </summary>
	public static CompiledExpression Compile(string expr) {
		var id = IdForExpression(expr);
		var f = ExpressionPrecompiles.GetCompiledFuncForId(id);
		if (f != null) return new CompiledExpression(null, f);
		var ops = TransformOps(ExpressionParser.ParseExpr(expr));
		return new CompiledExpression(ops, f);
	}
	
	static OpCode MakeOpCode(ExpressionParser.Operation op) {
		// Token modes other than the four handled here produce null and are dropped by
		// TransformOps.
		switch (op.value.mode) {
			case ExpressionParser.Token.Mode.Func: {
				Func func;
				if (Functions.TryGetValue(op.value.value, out func)) {
					// op.extra carries the argument count.
					return new CallOp(func, op.extra);
				} else throw new Exception("Undefined function '" + op.value.value + "'");
			}
			case ExpressionParser.Token.Mode.Number: return new ValueOp(Int32.Parse(op.value.value));
			case ExpressionParser.Token.Mode.String: return new VarOp(op.value.value);
			case ExpressionParser.Token.Mode.Operator: {
				// A value.extra of 1 marks a unary operator; only - and ! are handled, and any
				// other unary symbol falls through to null.
				if (op.value.extra == 1) {
					if (op.value.value == "-") return NegateOp.Instance;
					else if (op.value.value == "!") return NotOp.Instance;
				} else switch (op.value.value) {
					case "+": return AddOp.Instance;
					case "-": return SubOp.Instance;
					case "*": return MulOp.Instance;
					case "/": return DivOp.Instance;
					case "%": return ModOp.Instance;
					case "&&": return AndOp.Instance;
					case "||": return OrOp.Instance;
					case "==": return EqOp.Instance;
					case "!=": return NEqOp.Instance;
					case "<": return LtOp.Instance;
					case "<=": return LtEqOp.Instance;
					case ">": return GtOp.Instance;
					case ">=": return GtEqOp.Instance;
				}
				break;
			}
		}
		return null;
	}
}
