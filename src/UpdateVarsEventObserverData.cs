/*
 * Asset holding an ordered list of conditional variable assignments. Execute runs them in order
 * against one context: each entry's optional test expression is checked, and when it passes, the
 * named variable is set to the value expression. An entry flagged stopOnTrue ends the run after it
 * assigns. Expressions compile lazily on first use and are cached on each entry.
 */
using UnityEngine;
using System;

[PersistentScriptableObject]
public class UpdateVarsEventObserverData : ScriptableObject, IPreCompilable
{
    [Serializable]
    public class Data
    {
        public string varName;
        public string testExpr;
        public string setExpr;

        public bool stopOnTrue;

        CompiledExpression realTestExpr;
        CompiledExpression realSetExpr;

        public bool Execute(IExprContext forEnt, IExprContext testCtx, IExprContext getCtx)
        {
            // Compiled once per entry and kept for later calls.
            if (realSetExpr == null)
                realSetExpr = ExpressionEvaluator.Compile(setExpr);

            if (!string.IsNullOrEmpty(testExpr) && realTestExpr == null)
                realTestExpr = ExpressionEvaluator.Compile(testExpr);

            // An empty test expression leaves realTestExpr null, so the assignment always happens.
            if ((realTestExpr == null) || realTestExpr.BoolEvaluate(testCtx))
            {
                forEnt.SetValue(varName, realSetExpr.Evaluate(getCtx));

                // A failed test returns false, so a stopOnTrue entry ends the run only when it
                // actually assigns.
                return stopOnTrue;
            }

            return false;
        }
    }

    [SerializeField]
    Data[] _data;

    string[] IPreCompilable.GetAllExprs()
    {
        // Two slots per entry: the test expression at even indices and the set expression at the
        // next odd index. An entry without a test contributes its empty or null test string.
        string[] exprs = new string[_data.Length * 2];

        for (int i = 0; i < _data.Length; ++i)
        {
            int index = i * 2;

            exprs[index] = _data[i].testExpr;
            exprs[index + 1] = _data[i].setExpr;
        }

        return exprs;
    }

    public void Execute(IExprContext forEnt, IExprContext testCtx, IExprContext getCtx)
    {
        // Missing test or value contexts fall back to the target, so by default all expressions
        // read and write the same context.
        if (testCtx == null) testCtx = forEnt;
        if (getCtx == null) getCtx = forEnt;

        if (_data != null)
        {
            for (int i = 0; i < _data.Length; ++i)
            {
                if (_data[i].Execute(forEnt, testCtx, getCtx))
                    break;
            }
        }
    }
}
