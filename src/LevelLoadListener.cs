/*
 * Calls a callback once on the next level load. RegisterListener makes a persistent object that
 * holds it, and OnLevelWasLoaded destroys that object and invokes the callback.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LevelLoadListener : MonoBehaviour
{
	public delegate void OnDoneFunc();
	OnDoneFunc onDone;

	void OnDestroy()
	{
		onDone = null;
	}

	void OnLevelWasLoaded()
	{
		var fun = onDone;
		// Clearing before the call ensures the callback runs only once.
		onDone = null;
		Destroy(gameObject);
		if ( fun != null )
		{
			fun();
		}
	}

	public static GameObject RegisterListener(OnDoneFunc onDone)
	{
		var go = new GameObject("LevelLoadListener");
		var listener = go.AddComponent<LevelLoadListener>();
		// DontDestroyOnLoad on the component keeps its game object alive across the load.
		DontDestroyOnLoad( listener );
		listener.onDone = onDone;
		return go;
	}
}
