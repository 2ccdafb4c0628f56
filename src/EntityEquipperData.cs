/*
 * Asset that maps a named variable plus an integer value to an EquipType. Entries are keyed by
 * variable name, and each holds a list of value-to-equip pairs. The name lookup and the name list
 * are both built on first use and cached, so later changes to the serialized array do not reach
 * them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class EntityEquipperData : ScriptableObject
{
    [Serializable]
    public class VarData
    {
        public int value;
        public EquipType result;
    }

    [Serializable]
    public class Data
    {
        public string varName;
        public VarData[] results;
    }

    [SerializeField]
    private Data[] _data;
    /// <summary>
    /// Lazily built caches, not serialized because they are private fields without SerializeField.
    /// </summary>
    private Dictionary<string, Data> savedDataLookup;
    private string[] savedDataNames;

    private Dictionary<string, Data> DataLookup
    {
        get
        {
            if (savedDataLookup == null)
            {
                savedDataLookup = new Dictionary<string,Data>();
                for (int i = 0; i < _data.Length; ++i)
                {
                    // Indexer assignment rather than Add, so a repeated variable name replaces the
                    // earlier entry instead of throwing.
                    savedDataLookup[_data[i].varName] = _data[i];
                }
            }
            return savedDataLookup;
        }
    }

    /// <summary>
    /// Returns the cached array itself, in serialized order, including any repeated names that the
    /// lookup collapsed.
    /// </summary>
    public string[] GetDataNames()
    {
        if (savedDataNames == null)
        {
            savedDataNames = new string[_data.Length];
            for (int i = 0; i < _data.Length; ++i)
            {
                savedDataNames[i] = _data[i].varName;
            }
        }
        return savedDataNames;
    }

    public bool HasDataForVar(string varName)
    {
        return DataLookup.ContainsKey(varName);
    }

    /// <summary>
    /// Finds the entry for varName, then returns the first result whose value matches; an unknown
    /// name or value yields null. Example: results 0:A, 1:B, 1:C with value 1 return B.
    /// </summary>
    public EquipType GetEquipForVar(string varName, int value)
    {
        Data d;
        if (DataLookup.TryGetValue(varName, out d))
        {
            for (int i = 0; i < d.results.Length; ++i)
            {
                if (value == d.results[i].value)
                {
                    return d.results[i].result;
                }
            }
        }
        return null;
    }
}
