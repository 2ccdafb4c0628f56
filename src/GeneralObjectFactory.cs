/*
 * Pools SimpleObjects, parenting each one to the level room that contains its spawn point or else
 * to the factory, and turning the GameObject on when handed out and off when deactivated.
 */
using UnityEngine;

public class GeneralObjectFactory : ComponentFactory<SimpleObject>
{
    private static GeneralObjectFactory instance;

    protected override void InitObject(SimpleObject obj, SimpleObject prefab)
    {
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.localRotation = prefab.transform.localRotation;
    }

    protected override void ActivateObject(SimpleObject obj)
    {
        obj.gameObject.SetActive(true);
    }

    protected override void DeactivateObject(SimpleObject obj)
    {
        obj.Deactivate();
        // Switching the GameObject off is what lets ComponentFactory's Update sweep it back into
        // the pool.
        obj.gameObject.SetActive(false);
    }

    public SimpleObject GetObject(SimpleObject prefab, Vector3 P)
    {
        // The room lookup tests a point 0.1 units above P instead of P itself.
        LevelRoom lvl = LevelRoom.GetRoomForPosition(P + Vector3.up * 0.1f, null);
        Transform parent = lvl != null ? lvl.transform : this.transform;

        SimpleObject ent = GetObject(prefab, parent, P);
        ent.Activate(lvl, true);

        return ent;
    }

    public static GeneralObjectFactory Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<GeneralObjectFactory>("GameObjectFactory", true);

            return instance;
        }
    }
}
