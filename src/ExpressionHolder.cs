/*
 * Holds one serialized text expression for a true/false test and one for an integer value. Each is
 * compiled on its first evaluation and then reused for every later call, whatever context is
 * passed.
 */
using UnityEngine;

// Small holder for conditional expressions, so a behaviour can choose values based on an expression context.
[PersistentScriptableObject]
public class ExpressionHolder : ScriptableObject, IPreCompilable
{
   [SerializeField]
   private string _boolExpr;

   [SerializeField]
   private string _valueExpr;

   /// <summary>
   /// These stay null until first use, and Unity does not serialize them, so every loaded instance
   /// compiles again once.
   /// </summary>
   private CompiledExpression realBool;
   private CompiledExpression realValue;


   public bool BoolEvaluate(IExprContext ctx)
   {
      if (realBool == null)
      {
         realBool = ExpressionEvaluator.Compile(_boolExpr);
      }
      return realBool.BoolEvaluate(ctx);
   }

   public virtual int Evaluate(IExprContext ctx)
   {
      if (realValue == null)
      {
         realValue = ExpressionEvaluator.Compile(_valueExpr);
      }
      return realValue.Evaluate(ctx);
   }

   public virtual string[] GetAllExprs()
   {
      return new string[] { _boolExpr, _valueExpr };
   }
}
