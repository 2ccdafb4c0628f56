/*
 * Maps string ids set in the inspector to a component, a GameObject, or a child name resolved
 * under this transform. The id dictionary is built once on first use and then serves GetComp,
 * GetObject and SetDataEnabled. The latter two resolve a name-only entry with
 * TransformUtility.FindFirst and store the found GameObject back into the shared entry, so later
 * calls skip the search.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectComponentMap : MonoBehaviour {

    [System.Serializable]
    public class MapEntry
    {
        public string name;
        public MonoBehaviour comp;
        public GameObject gameObject;
        public string objName;
    }

    [SerializeField]
    private MapEntry[] _data;

    private Dictionary<string, MapEntry> lookup = null;
    private Dictionary<string, MapEntry> FinalLookup
    {
        get
        {
            if (lookup == null)
            {
                lookup = new Dictionary<string, MapEntry>();
                // Entries with no component, object or child name are left out, so looking them up
                // acts like an unknown id. Dictionary.Add throws on a repeated or null name, and
                // the table is never rebuilt, so later edits to _data are not seen.
                for (int i = _data.Length - 1; i >= 0; --i)
                {
                    if (_data[i].comp != null || _data[i].gameObject != null || !string.IsNullOrEmpty(_data[i].objName))
                    {
                        lookup.Add(_data[i].name, _data[i]);
                    }
                }
            }

            return lookup;
        }
    }

    public Component GetComp(string id)
    {
        MapEntry M;
        bool wasFound = FinalLookup.TryGetValue(id, out M);
        if (wasFound)
        {
            return M.comp;
        }

        return null;
    }

    public GameObject GetObject(string id)
    {
        MapEntry M;
        bool wasFound = FinalLookup.TryGetValue(id, out M);
        if (wasFound)
        {
            // A failed search leaves gameObject null, so the next call searches again; a stored
            // object that Unity has destroyed also compares equal to null and is looked up again.
            if (M.gameObject == null && !string.IsNullOrEmpty(M.objName))
            {
                Transform T = TransformUtility.FindFirst(transform, M.objName);
                if (T != null)
                {
                    M.gameObject = T.gameObject;
                }
            }

            return M.gameObject;
        }

        return null;
    }

    public void SetDataEnabled(string id, bool enable)
    {
        MapEntry M;
        bool wasFound = FinalLookup.TryGetValue(id, out M);
        if (wasFound)
        {
            // Both the component and the object are switched when an entry has both.
            if (M.comp != null)
            {
                M.comp.enabled = enable;
            }

            if (M.gameObject == null && !string.IsNullOrEmpty(M.objName))
            {
                Transform T = TransformUtility.FindFirst(transform, M.objName);
                if (T != null)
                {
                    M.gameObject = T.gameObject;
                }
            }

            if (M.gameObject != null)
            {
                M.gameObject.SetActive(enable);
            }
        }
    }
}
