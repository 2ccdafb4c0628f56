/*
 * Gathers key/value strings from a list of VarLookupValue components, each pairing an inspector
 * key with a value its subclass computes, such as a fixed string or a formatted level timer.
 * VarLookupHolder asks each one in turn and collects the pairs into one dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class VarLookupValue : MonoBehaviour
{
    [SerializeField]
    private string _key;

    public void GetKeyValue(out string key, out string value)
    {
        key = _key;
        value = GetValue();
    }

    protected abstract string GetValue();
}

public class VarLookupHolder : MonoBehaviour
{
    [SerializeField]
    private VarLookupValue[] _values;

    private Dictionary<string, string> values;
    public Dictionary<string, string> GetValues()
    {
        if (values == null)
        {
            values = new Dictionary<string, string>();
        }

        // The same dictionary is cleared and refilled on every call, so a result kept from an
        // earlier call changes too.
        values.Clear();
        if (_values != null)
        {
            // Walking backward and overwriting means the entry earliest in the array wins for a
            // repeated key; null entries and empty keys are skipped.
            for (int i =  _values.Length - 1; i >= 0; --i)
            {
                VarLookupValue giver = _values[i];
                if (giver != null)
                {
                    string key, value;
                    giver.GetKeyValue(out key, out value);
                    if (!string.IsNullOrEmpty(key))
                    {
                        values[key] = value;
                    }
                }
            }
        }
        return values;
    }
}

public class VarLookupSimple : VarLookupValue
{
    [SerializeField]
    private string _value;

    protected override string GetValue()
    {
        return _value;
    }
}

public class VarLookupTimer : VarLookupValue
{
    [SerializeField]
    private LevelTime _time;

    [SerializeField]
    private string _timer;

    [SerializeField]
    private float _timerAdd;

    [SerializeField]
    private float _timerWrap;

    [SerializeField]
    private float _timerScale = 1;

    [SerializeField]
    private string _format;

    private float GetTime()
    {
        if (_time == null)
        {
            _time = LevelTime.Instance;
        }

        // With no LevelTime at all the time reads as 0.
        return _time != null ? _time.GetTime(_timer) : 0;
    }

    protected override string GetValue()
    {
        float At = _timerAdd + GetTime();
        if (_timerWrap > 0)
        {
            // Wrapping comes before scaling: offset 10, time 95 and wrap 60 give 105, repeated to
            // 45, then multiplied by _timerScale.
            At = Mathf.Repeat(At, _timerWrap);
        }

        return StringUtility.ConvertToTime(At * _timerScale, _format);
    }
}
