/*
 * Pools Entity instances: a new one copies the prefab's scale and rotation, is initialised once,
 * records the prefab rotation as its base and takes the prefab's name; Activate is called each
 * time one is handed out.
 */
using UnityEngine;

public class EntityFactory : ComponentFactory<Entity>
{
    private static EntityFactory instance;

    protected override void InitObject(Entity obj, Entity prefab)
    {
        obj.transform.localScale = prefab.transform.localScale;
        obj.transform.localRotation = prefab.transform.localRotation;

        obj.Init();
        obj.RegisterBaseRotation(prefab.transform.localRotation);

        // Without this, Instantiate leaves the clone's name with a "(Clone)" suffix.
        obj.name = prefab.name; // More for debugging than anything else...
    }

    protected override void ActivateObject(Entity obj)
    {
        obj.Activate();
    }

    public Entity GetEntity(Entity ent, Transform parent, Vector3 P)
	{
        return GetObject(ent, parent, P);
	}

	public static EntityFactory Instance
	{
		get
		{
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<EntityFactory>("EntityFactory", true);

			return instance;
		}
	}
}
