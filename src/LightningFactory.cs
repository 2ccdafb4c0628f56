/*
 * Pools Lightning instances, which copy the prefab's scale and rotation when they are created.
 */
using UnityEngine;

public class LightningFactory : ComponentFactory<Lightning>
{
    private static LightningFactory instance = null;

    protected override void InitObject(Lightning obj, Lightning prefab)
    {
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.localRotation = prefab.transform.localRotation;
    }

    public Lightning StartLightning(Lightning prefab, Vector3 from, Vector3 to, float scale = 1f)
    {
        Lightning l = GetObject(prefab, null, from);
        // The base factory never switches the GameObject on, and a reused instance is inactive, so
        // it is activated here before StartLightning runs toward the target.
        l.gameObject.SetActive(true);
        l.StartLightning(to, scale);

        return l;
    }

    public static LightningFactory Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<LightningFactory>("LightningPool", true);

            return instance;
        }
    }
}
