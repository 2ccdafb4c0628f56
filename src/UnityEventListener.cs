/*
 * Forwards Unity's Start, OnDestroy and OnApplicationQuit messages to C# events, so other code can
 * react to this object's lifecycle.
 */
using UnityEngine;

public class UnityEventListener : MonoBehaviour
{
	public delegate void OnEventFunc();
	public event OnEventFunc StartHook;
	public event OnEventFunc OnDestroyHook;
	public event OnEventFunc OnApplicationQuitHook;

	void Start()
	{
		if(StartHook != null)
			StartHook();
	}

	void OnDestroy()
	{
		if(OnDestroyHook != null)
			OnDestroyHook();
	}

	void OnApplicationQuit()
	{
		if(OnApplicationQuitHook != null)
			OnApplicationQuitHook();
	}
}
