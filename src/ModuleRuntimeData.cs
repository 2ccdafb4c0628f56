/*
 * A serialized list of init function names for a module. The list is created on first add and
 * never holds duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModuleRuntimeData : ScriptableObject
{
    [SerializeField]
    private List<string> _inits;

    /// <summary>
    /// Returns a copy, which is empty when nothing has been added.
    /// </summary>
    public string[] GetInitFuncs()
    {
        if (_inits == null)
            return new string[0];
        return _inits.ToArray();
    }

    public void AddInit(string str)
    {
        if (_inits == null)
            _inits = new List<string>();

        if (!_inits.Contains(str))
            _inits.Add(str);
    }

    public void RemoveInit(string str)
    {
        if (_inits != null)
            _inits.Remove(str);
    }
}
