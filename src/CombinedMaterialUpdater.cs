/*
 * Gives this hierarchy private copies of the listed materials. Awake clones each base material,
 * and GatherMaterials swaps every matching shared material on child renderers, inactive ones
 * included, for the clone at the same index, so SetFloat affects only this hierarchy. The swap is
 * repeated on level rebuild messages, and the clones are destroyed with the component.
 */
using UnityEngine;

public class CombinedMaterialUpdater : MonoBehaviour
{
    [SerializeField]
    private Material[] _baseMats;

    private Material[] newMats;

    void Awake()
    {
        newMats = new Material[_baseMats.Length];
        for (int i = 0; i < newMats.Length; ++i)
        newMats[i] = new Material(_baseMats[i]);
        GatherMaterials();
    }

    void OnDestroy()
    {
        if (newMats != null)
        {
            for (int i = 0; i < newMats.Length; ++i)
            {
                var m = newMats[i];
                if (m != null) Destroy(m);
            }
        }
    }

    void OnLevelPrioRebuild()
    {
        GatherMaterials();
    }

    void OnLevelRebuild()
    {
        GatherMaterials();
    }

    /// <summary>
    /// This is an expensive operation, since it displaces shared materials.
    /// </summary>
    private void GatherMaterials()
    {
        var rens = gameObject.GetComponentsInChildren<Renderer>(true);
        int swaps = 0;
        foreach (var r in rens)
        {
            // sharedMaterials returns a copy of the array, so edits must be assigned back;
            // renderers without a match are left untouched.
            var mats = r.sharedMaterials;
            bool changed = false;
            for (int j = 0; j < mats.Length; ++j)
                for (int i = 0; i < _baseMats.Length; ++i)
                    if (mats[j] == _baseMats[i])
                    {
                        mats[j] = newMats[i];
                        changed = true;
                        swaps++;
                    }
            if (changed)
                r.sharedMaterials = mats;
        }
    }

    public void SetFloat(string name, float value)
    {
        if (newMats != null)
        foreach (var m in newMats)
        {
            m.SetFloat(name, value);
        }
    }
}
