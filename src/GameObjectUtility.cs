/*
 * Static helpers for game objects. They send a message to every active object and log how long it
 * took, find components including inactive children, get or add a component, find components by
 * interface type, and instantiate a prefab under a parent while copying the prefab's local
 * transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public static class GameObjectUtility
{
	public static void BroadcastToAll( string method, object value=null )
	{
		var stopwatch = Stopwatch.StartNew();
		// FindObjectsOfType returns only active objects, so inactive ones get no message.
		var objs = UnityEngine.Object.FindObjectsOfType<GameObject>();
		for ( int i = 0; i < objs.Length; i++ )
		{
			// DontRequireReceiver lets objects without the method skip the message without logging
			// an error.
			objs[i].SendMessage( method, value, SendMessageOptions.DontRequireReceiver );
		}
		stopwatch.Stop();
		Debug.Log( "Broadcasting " + method + " to " + objs.Length + " objects took " + stopwatch.ElapsedMilliseconds + " ms");
	}

	public static T GetComponentInChildrenAll<T>( this GameObject go ) where T : UnityEngine.Component
	{
		// Passing true includes inactive children. The result is the first match, or null when
		// there is none.
		var components = go.GetComponentsInChildren<T>(true);
		if ( components.Length > 0 ) return components[0];
		else return null;
	}

	public static T GetOrAddComponent<T>( this GameObject go ) where T : UnityEngine.Component
	{
		var com = go.GetComponent<T>();
		if ( com == null )
		{
			com = go.AddComponent<T>();
		}
		return com;
	}

	public static T GetComponentInterface<T>( GameObject go ) where T : class
	{
		var components = go.GetComponents<Component>();
		// Walks from last to first, so the most recently listed matching component is returned.
		for ( int i = components.Length-1; i >= 0; i-- )
		{
			var t = components[i] as T;
			if ( t != null )
			{
				return t;
			}
		}
		return null;
	}

	public static List<T> GetComponentsInterface<T>( GameObject go ) where T : class
	{
		var components = go.GetComponents<Component>();
		var list = new List<T>();
		// The same reverse walk means the list comes out in reverse component order.
		for ( int i = components.Length-1; i >= 0; i-- )
		{
			var t = components[i] as T;
			if ( t != null )
			{
				list.Add(t);
			}
		}
		return list;
	}

	public static T TransformInstantiate<T>( T prefab, Transform parent ) where T : Component
	{
		var obj = UnityEngine.Object.Instantiate(prefab) as T;
		var tt = obj.transform;
		var pt = prefab.transform;
		// The parent is set before the local values, so the copied scale, rotation and position
		// are relative to the new parent rather than kept from the world pose.
		tt.parent = parent;
		tt.localScale = pt.localScale;
		tt.localRotation = pt.localRotation;
		tt.localPosition = pt.localPosition;
		return obj;
	}

	public static GameObject TransformInstantiate( GameObject prefab, Transform parent )
	{
		var obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
		var tt = obj.transform;
		var pt = prefab.transform;
		tt.parent = parent;
		tt.localScale = pt.localScale;
		tt.localRotation = pt.localRotation;
		tt.localPosition = pt.localPosition;
		return obj;
	}
}
