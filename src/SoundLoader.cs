/*
 * Caches AudioClips loaded by name from the Resources Sounds folder, so each is loaded only once
 * until ClearAll unloads them all.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SoundLoader
{
	private static Dictionary<string, UnityEngine.AudioClip> loadedClips = new Dictionary<string, UnityEngine.AudioClip>();
	
	public static UnityEngine.AudioClip GetClip(string name)
	{
		UnityEngine.AudioClip ret;

		if (loadedClips.TryGetValue(name, out ret)) {
			return ret;
		}
		
		ret = (UnityEngine.AudioClip) UnityEngine.Resources.Load("Sounds/" + name);
		// A missing clip is cached as null, so later calls return null without loading again.
		loadedClips.Add(name, ret);
		return ret;
	}
	
	public static void ClearAll()
	{
		foreach(KeyValuePair<string, UnityEngine.AudioClip> i in loadedClips)
		{
			UnityEngine.Resources.UnloadAsset(i.Value);
		}
		loadedClips.Clear();
	}
}
