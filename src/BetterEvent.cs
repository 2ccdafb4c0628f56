/*
 * Holds inspector-set pairs of a Unity object and a method name, and calls those methods through
 * reflection when invoked.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Provides custom UnityEvent-like functionality that works without arguments.
/// </summary>
[Serializable]
public class BetterEvent {
    [Serializable]
    public class Data {
        public UnityEngine.Object target;
        public string method;
    }

    [SerializeField]
    private Data[] _data;

    /// <summary>
    /// Runs entries from last to first, skipping unset or destroyed targets and names that find no
    /// instance method. The method must take no parameters, because it is invoked with null
    /// arguments.
    /// </summary>
    public void Invoke() {
        for (int i = _data.Length - 1; i >= 0; i--) {
            Data dat = _data[i];

            UnityEngine.Object target = dat.target;

            if (target != null) {
                Type t = target.GetType();

                MethodInfo method = t.GetMethod(dat.method,
                    BindingFlags.Instance |
                    BindingFlags.Public |
                    BindingFlags.NonPublic);

                if (method != null) {
                    method.Invoke(target, null);
                }
            }
        }
    }

    public Data[] GetData() {
        return _data;
    }

    public void SetData(Data[] data) {
        _data = data;
    }
}
