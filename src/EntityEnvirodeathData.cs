/*
 * Asset holding per-mode settings for environmental deaths; each entry names a mode and carries
 * its death data, damage, and flags for using or inheriting the default data.
 */
using UnityEngine;
using System;

[PersistentScriptableObject]
public class EntityEnvirodeathData : ScriptableObject
{
    [Serializable]
    public class Data
    {
        public string deathMode;
        public bool useDefaultData = false;
        public bool inheritDefaultData = false;
        public KillableOverrideData.DeathData deathData;
        public float damage = 1.0f;
    }

    [SerializeField]
    private Data[] _modes;

    /// <summary>
    /// Linear search from the end, so the last entry with a matching mode name wins; an unknown
    /// mode returns null.
    /// </summary>
    public Data GetDataForMode(string mode)
    {
        for (int i = _modes.Length - 1; i >= 0; --i)
        {
            if (_modes[i].deathMode == mode) return _modes[i];
        }

        return null;
    }
}
