/*
 * Holds a serialized version triple and formats it as the major number, a two-digit minor and a
 * four-digit revision.
 */
using UnityEngine;
using System;

[PersistentScriptableObject]
public class GameVersion : ScriptableObject
{
    [Serializable]
    public class Data
    {
        public int major = 1;
        public int minor = 0;
        public int rev = 0;

        public string FullVersion()
        {
            // For example, 1, 2 and 37 give "1.02.0037"; the default values give "1.00.0000".
            return major.ToString() + "." + minor.ToString("D2") + "." + rev.ToString("D4");
        }
    }

    [SerializeField]
    Data _data;

    public string GetVersion()
    {
        return _data.FullVersion();
    }
}
