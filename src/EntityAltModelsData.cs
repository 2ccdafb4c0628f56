/*
 * Asset mapping integer values to mesh names and mesh names to alternate mesh entries, so a value
 * resolves to a mesh in two lookups.
 */
using UnityEngine;
using System;

[PersistentScriptableObject]
public class EntityAltModelsData : ScriptableObject
{
    [Serializable]
    public class VarData
    {
        public int value;
        public string mesh;
    }

    [SerializeField]
    private EntityAltModels.AltMesh[] _meshes;
    [SerializeField]
    private VarData[] _varConnects;

    /// <summary>
    /// Searches from the end, so when names repeat the last entry wins; returns null when the array
    /// is missing or nothing matches.
    /// </summary>
    public EntityAltModels.AltMesh GetMeshByName(string name)
    {
        if (_meshes != null)
        {
            for (int i = _meshes.Length - 1; i >= 0; --i)
            {
                if (_meshes[i].name == name) return _meshes[i];
            }
        }
        return null;
    }

    public string GetMeshNameForValue(int value)
    {
        if (_varConnects != null)
        {
            for (int i = _varConnects.Length - 1; i >= 0; --i)
            {
                if (_varConnects[i].value == value) return _varConnects[i].mesh;
            }
        }
        return null;
    }

    /// <summary>
    /// Chains both lookups; an unmapped value gives a null name, which then matches only a mesh
    /// entry whose name is also null.
    /// </summary>
    public EntityAltModels.AltMesh GetMeshForValue(int value)
    {
        return GetMeshByName(GetMeshNameForValue(value));
    }
}
