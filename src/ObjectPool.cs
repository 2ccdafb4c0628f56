/*
 * Keeps a list of instances for each prefab and hands out one that is inactive in the hierarchy,
 * creating a new one only when none qualifies.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ObjectPool<T> where T : Component
{
    public delegate void InitFunc(T obj, T prefab);

    public InitFunc OnInit;
    
    private Dictionary<T, List<T>> objects = new Dictionary<T, List<T>>();

    private T MakeNew(T prefab, Vector3 pos)
    {
        // A new instance takes the prefab's local rotation, and OnInit runs once for it; pos is
        // used only here, so reused instances keep their old transform and callers must place
        // them.
        T obj = (T) GameObject.Instantiate(prefab, pos, prefab.transform.localRotation);

        if (OnInit != null)
            OnInit(obj, prefab);

        return obj;
    }

    public bool HasObject(T prefab)
    {
        List<T> list;

        if (!objects.TryGetValue(prefab, out list))
            return false;

        for (int i = list.Count - 1; i >= 0; i--)
        {
            T obj = list[i];

            // Only instances active in the hierarchy count; inactive or destroyed ones do not make
            // this true.
            if (obj != null && obj.gameObject.activeInHierarchy)
                return true;
        }

        return false;
    }

    public T GetObject(T prefab, Vector3 pos, List<T> except = null)
    {
        List<T> list;

        if (objects.TryGetValue(prefab, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                T obj = list[i];

                if (obj == null || obj.gameObject.activeInHierarchy)
                    continue;

                if (except == null || !except.Contains(obj))
                    return obj;
            }
        }
        else
        {
            list = new List<T>();
            objects.Add(prefab, list);
        }

        T newObj = MakeNew(prefab, pos);

        // A new instance fills the first slot left null by a destroyed object before the list
        // grows; for example, with slots [a, null] it goes to index 1.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null)
            {
                list[i] = newObj;

                return newObj;
            }
        }

        list.Add(newObj);

        return newObj;
    }
}
