/*
 * Base for pooled component spawners: GetObject takes an instance from an ObjectPool, places and
 * parents it, adds it to activeObjects and turns the behaviour on. Update later drops entries that
 * were destroyed or went inactive, and moves the live ones back under Root so they can be reused.
 * Subclasses supply InitObject, which the pool's OnInit runs once for each new instance, and the
 * Activate and Deactivate hooks. The behaviour turns itself off whenever it is tracking no
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ComponentFactory<T> : MonoBehaviour where T : Component
{
	Transform root;

    private ObjectPool<T> objects = new ObjectPool<T>();
	private List<T> activeObjects = new List<T>();

	protected abstract void InitObject(T obj, T prefab);

	private void Awake()
	{
        objects.OnInit = InitObject;
	}

	private void Update()
	{
		// Remove dead objects
		for(int i = activeObjects.Count-1; i >= 0; i--)
		{
			T ent = activeObjects[i];

			// Destroyed objects and objects inactive in the hierarchy both count as finished; only
			// those still alive get reparented and reset.
			if (ent == null || !ent.gameObject.activeInHierarchy)
			{
				activeObjects.RemoveAt(i);

                if (ent != null)
				    DoDeactivate(ent);
			}
		}

		if (activeObjects.Count == 0)
			enabled = false;
	}

	public void DeactivateAll()
	{
		for(int i = activeObjects.Count-1; i >= 0; i--)
		{
			T ent = activeObjects[i];

			if (ent != null)
                DeactivateObject(ent);
		}
	}

	public Transform Root
	{
		get
		{
			if (root == null)
				root = transform;

			return root;
		}
	}

	protected virtual void ActivateObject(T obj)
	{
	}

	protected virtual void DeactivateObject(T obj)
	{
	}

	private void DoDeactivate(T ent)
	{
		DeactivateObject(ent);

		ent.transform.parent = Root;

		// This might be recycled by a networked owner, need to wipe the transform
		ent.transform.localPosition = Vector3.zero;
	}

	protected T GetObject(T prefab, Transform parent, Vector3 P)
	{
		// activeObjects is passed as the exclusion list, so an instance switched off this frame
		// but not yet swept by Update is not handed out a second time.
		T obj = objects.GetObject(prefab, P, activeObjects);

		// Initialise the object in the world
		obj.transform.position = P;
		obj.transform.parent = parent;
        obj.transform.localScale = prefab.transform.localScale;
		
		activeObjects.Add(obj);
		enabled = true;

		ActivateObject(obj);

		return obj;
	}

    public void Preload(T prefab)
    {
        if (objects.HasObject(prefab))
            return;

		T obj = objects.GetObject(prefab, Vector3.zero, null);
        obj.transform.parent = Root;
        obj.transform.localPosition = Vector3.zero;

        // Make sure it's off
        obj.gameObject.SetActive(false);
    }
}
