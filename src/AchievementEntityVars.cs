/*
 * Unlocks an achievement once the sum of several entity vars, each capped at its own maxValue,
 * reaches _targetVal. DoEnable builds a set of var names that can affect the sum. VarUpdated
 * reacts only to changes of those names and recomputes the whole capped total each time. A VarData
 * is read either from a plain var name or from an expression evaluated against the owner.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// When an entity's vars go over a certain point, the achievement will be unlocked
/// </summary>
public class AchievementEntityVars : EntityComponent
{
    [System.Serializable]
    public class VarData
    {
        public string varName;
        public ExpressionHolder complexVar;
        public string[] varSignals;
        public int maxValue;

        /// <summary>
        /// When complexVar is set it takes precedence, and varName is ignored for the value.
        /// </summary>
        public int GetValue(IExprContext ctx)
        {
            if (complexVar != null)
            {
                return complexVar.Evaluate(ctx);
            }
            else
            {
                return ctx.GetValue(varName);
            }
        }
    }

    [SerializeField] AchievementId _result;
    [SerializeField] VarData[] _data;
    [SerializeField] int _targetVal;

    bool isActive;
    int maxValue = 0;
    HashSet<string> lookup = new HashSet<string>();

    protected override void DoEnable(Entity owner)
    {
        isActive = AchievementListener.Instance.IsActive;

        if (isActive)
        {
            maxValue = 0;
            lookup.Clear();

            for(int i = 0; i < _data.Length; i++)
            {
                var item = _data[i];

                maxValue += _data[i].maxValue;

                if(!string.IsNullOrEmpty(item.varName))
                {
                    lookup.Add(item.varName);
                }

                // An expression can depend on several vars, so its varSignals list the keys whose
                // changes should trigger a recount.
                if (item.complexVar != null && item.varSignals != null)
                {
                    for(int j = item.varSignals.Length - 1; j >= 0; j--)
                    {
                        lookup.Add(item.varSignals[j]);
                    }
                }
            }
        }
    }

    protected override void DoActivate()
    {
        if(isActive)
        {
            owner.LocalEvents.VarSetListener += VarUpdated;
        }
    }

    protected override void DoDeactivate()
    {
        if (isActive)
        {
            owner.LocalEvents.VarSetListener -= VarUpdated;
        }
    }

    void VarUpdated(Entity ent, string key, int value)
    {
        // Keys outside the lookup set are ignored, so unrelated var changes never trigger the
        // recount.
        if (lookup.Contains(key))
        {
            int current = 0;

            for (int i = _data.Length - 1; i >= 0; i--)
            {
                var data = _data[i];

                // Each entry contributes at most its maxValue: with caps 3 and 3 and values 5 and
                // 1, current is 3 + 1 = 4, which meets a _targetVal of 4.
                current += Mathf.Min(data.GetValue(owner), data.maxValue);
            }

            if (current >= _targetVal)
            {
                AchievementListener.Instance.UnlockAchievement(_result);
            }
        }
    }
}
