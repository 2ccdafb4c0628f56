/*
 * Keeps one persistent root object that parents long-lived system objects and shared prefab
 * instances. The root is found or created on first use and kept across scene loads. Objects made
 * with the free flag go under a separate root object instead. Each prefab is instantiated once,
 * and that instance is cached per prefab in a static dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemRoot : MonoBehaviour
{
	private static SystemRoot savedInstance = null;
	private Transform savedFreeRoot = null;

	private static Dictionary<Component, Component> prefabLookup = new Dictionary<Component, Component>();

	private static SystemRoot Instance
	{
		get
		{
			// I know the lazyness is bad for error messages at this point
			// but is doesn't hurt to have only one script in the game which uses this.
			if(savedInstance == null)
			{
				SystemRoot root = FindObjectOfType(typeof(SystemRoot)) as SystemRoot;
				
				if(root == null)
				{
					GameObject rootObj = new GameObject("SystemRoot");
					root = rootObj.AddComponent<SystemRoot>();
				}
				
				savedInstance = root;
				
				// Children parented under the root persist across scene loads together with it.
				DontDestroyOnLoad(savedInstance);
			}
			
			return savedInstance;
		}
	}


	private Transform FreeRoot
	{
		get
		{
			if(savedFreeRoot == null)
			{
				GameObject rootObj = new GameObject("FreeSystems");
				savedFreeRoot = rootObj.transform;
			}

			return savedFreeRoot;
		}
	}


	public static GameObject MakeSystemObject(string name, bool free = false)
	{
		GameObject gobj = new GameObject(name);
		Transform tran = gobj.transform;
		
		Transform dest = (free ? Instance.FreeRoot : Instance.transform);
		
		tran.parent = dest;
		// Assigning the parent keeps the world scale, so local scale is reset to make the object
		// inherit the root's scale.
		tran.localScale = Vector3.one;
		
		return gobj;
	}


	public static T FindOrMakeSystemObject<T>(string name, bool free = false) where T : Component
	{
		// Any existing component of this type in the scene is reused, whatever its name or parent.
		T outVal = FindObjectOfType(typeof(T)) as T;
		
		if(outVal == null)
		{
			GameObject go = SystemRoot.MakeSystemObject(name, free);
			outVal = go.AddComponent<T>();
		}

		return outVal;
	}

	public static T GetSharedPrefab<T>(T prefab) where T : Component
	{
		Component outVal;
		bool foundExisting = prefabLookup.TryGetValue(prefab, out outVal);
		
		// A destroyed instance compares equal to null in Unity, so it is replaced with a fresh
		// one.
		if(!foundExisting || outVal == null)
		{
			outVal = Instantiate(prefab) as Component;

			// Drops the "(Clone)" suffix that Instantiate adds.
			outVal.name = prefab.name;
			outVal.transform.parent = Instance.transform;

			prefabLookup[prefab] = outVal;
		}
		
		return (outVal as T);
	}
}
