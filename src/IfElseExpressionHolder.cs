/*
 * Adds an ordered list of test and return expression pairs to the expression holder. Evaluate
 * returns the value of the first pair whose test passes, and falls back to the base value
 * expression when none pass. Each pair compiles its expressions on first use and caches them.
 * GetAllExprs also lists every pair's strings.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// If-else chain support added to expression holder. If the chain doesn't resolve to anything, we fall back to the
// expression in the main class.
[PersistentScriptableObject]
public class IfElseExpressionHolder : ExpressionHolder
{
   [Serializable]
   public class Data
   {
      public string testExpr;
      public string retExpr;
      public bool invertTest;

      CompiledExpression realTestExpr;
      CompiledExpression realRetExpr;

      public bool ShouldExecute(IExprContext ctx)
      {
         if (realTestExpr == null && !string.IsNullOrEmpty(testExpr))
         {
            realTestExpr = ExpressionEvaluator.Compile(testExpr);
         }
         // XOR applies the inversion. An empty test counts as false before inversion, so a pair
         // with an empty test and invertTest set always runs and acts as an else branch.
         if (realTestExpr != null)
            return realTestExpr.BoolEvaluate(ctx) ^ invertTest;
         else
            return invertTest;
      }

      public int Execute(IExprContext ctx)
      {
         if (realRetExpr == null)
         {
            realRetExpr = ExpressionEvaluator.Compile(retExpr);
         }
         return realRetExpr.Evaluate(ctx);
      }
   }

   [SerializeField]
   private Data[] _ifChain;

   public override int Evaluate(IExprContext ctx)
   {
      if (_ifChain != null)
      {
         for (int i = 0; i < _ifChain.Length; i++)
         {
            Data d = _ifChain[i];
            if (d.ShouldExecute(ctx))
            {
               return d.Execute(ctx);
            }
         }
      }
      // Reached only when no pair ran; BoolEvaluate is inherited unchanged and ignores the chain.
      return base.Evaluate(ctx);
   }

   public override string[] GetAllExprs()
   {
      List<string> exprs = new List<string>(base.GetAllExprs());

      if (_ifChain != null)
      {
         for (int i = 0; i < _ifChain.Length; i++)
         {
            // Empty test strings are added too, so every pair contributes exactly two entries.
            exprs.Add(_ifChain[i].testExpr);
            exprs.Add(_ifChain[i].retExpr);
         }
      }

      return exprs.ToArray();
   }
}
