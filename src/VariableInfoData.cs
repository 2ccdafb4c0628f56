/*
 * Holds inspector-made tables that turn an integer variable into display data: a name,
 * description, icon and optional count. VarData.GetValue gets the integer from an expression or a
 * named context variable, picks the ValueData with that value, and wraps it in a RealValueData.
 * GetAllData does this for every VarData in sortIndex order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[PersistentScriptableObject]
public class VariableInfoData : ScriptableObject
{
    [SerializeField]
    private VarData[] _data;

    #region Data Classes
    [Serializable]
    public class ValueData
    {
        public int value;
        public string name;
        public string desc;
        public Texture2D icon;

        public int count;
        public bool hasCount;
        public bool cancelCount;
    }

    public class RealValueData
    {
        public RealValueData(ValueData value)
        {
            name = value.name;
            desc = value.desc;
            icon = value.icon;

            count = value.count;
            hasCount = value.hasCount;
        }

        public RealValueData(ValueData value, int count)
        {
            name = value.name;
            desc = value.desc;
            icon = value.icon;

            this.count = count;
            // With a computed count, hasCount comes from cancelCount rather than from the entry's
            // hasCount.
            hasCount = !value.cancelCount;
        }

        public string name;
        public string desc;
        public Texture2D icon;

        public int count;
        public bool hasCount;
    }

    [Serializable]
    public class VarData
    {
        public string name;
        public int sortIndex;

        public ExpressionHolder complexIndex;
        public ExprVarHolderBase complexContext;
        public ExpressionHolder complexCounter;

        public ValueData[] values;

        private ValueData GetValue(int value)
        {
            // The first entry with a matching value wins, and null means no match.
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i].value == value)
                {
                    return values[i];
                }
            }

            return null;
        }

        public RealValueData GetValue(IExprContext context)
        {
            int value;
            if (complexIndex != null)
            {
                // complexContext, when set, replaces the caller's context for the index only; the
                // counter below is still evaluated against the caller's context.
                IExprContext B = complexContext != null ? (IExprContext)complexContext : context;
                value = complexIndex.Evaluate(B);
            }
            else
            {
                value = context.GetValue(name);
            }

            ValueData VD = GetValue(value);
            if (VD != null)
            {
                if (complexCounter != null)
                {
                    return new RealValueData(VD, complexCounter.Evaluate(context));
                }
                else
                {
                    return new RealValueData(VD);
                }
            }
            else
            {
                return null;
            }
        }
    }
    #endregion

    #region Lookup Functions
    [NonSerialized]
    private List<VarData> savedSortedData = null;
    private List<VarData> SortedData
    {
        get
        {
            if (savedSortedData == null)
            {
                // Copied and sorted once, ascending by sortIndex; the field is not serialized, so
                // the cache starts empty after loading, and edits to _data after first use are not
                // seen.
                savedSortedData = new List<VarData>(_data);
                savedSortedData.Sort((a, b) => { return a.sortIndex - b.sortIndex; });
            }
            return savedSortedData;
        }
    }

    static Comparison<VarData> cp;
    /// <summary>
    /// Result holds one item per VarData in sorted order, and an item is null when no ValueData
    /// matched.
    /// </summary>
    public List<RealValueData> GetAllData(IExprContext context)
    {
        List<VarData> S = SortedData;

        List<RealValueData> Result = new List<RealValueData>(S.Count);
        for (int i = 0; i < S.Count; ++i)
        {
            VarData VD = S[i];
            Result.Add(VD.GetValue(context));
        }

        return Result;
    }

    #endregion
}
