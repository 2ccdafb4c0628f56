/*
 * Keeps one instantiated controller per prefab, created on the first request and parented under
 * this object, and finds which of them owns a given entity.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControllerFactory : MonoBehaviour
{
	Transform root;
   
	private static ControllerFactory instance;
	private Dictionary<ControllerBase, ControllerBase> controllers = new Dictionary<ControllerBase, ControllerBase>();

	public Transform Root
	{
		get
		{
			if (root == null)
				root = transform;

			return root;
		}
	}

    public T GetController<T>(T prefab) where T : ControllerBase
    {
        ControllerBase controller;

        // The key is the prefab itself, so repeated requests with the same prefab return the same
        // instance; the cast back to T holds because the instance was cloned from a T.
        if (!controllers.TryGetValue(prefab, out controller))
        {
            controller = (ControllerBase)GameObject.Instantiate(prefab);
            controller.transform.parent = this.transform;
            controller.transform.localPosition = Vector3.zero;

            controllers.Add(prefab, controller);
        }

        return (T)controller;
    }

    public ControllerBase GetControllerForEnt(Entity ent)
    {
        // Returns the first controller whose HasEntity is true, skipping destroyed ones; returns
        // null when none matches.
        foreach (var pair in controllers)
        {
            ControllerBase c = pair.Value;

            if (c != null && c.HasEntity(ent))
                return c;
        }

        return null;
    }

   

    public static ControllerFactory Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<ControllerFactory>("Controllers", true);

            return instance;
        }
    }

    void Awake()
    {
    }
}
