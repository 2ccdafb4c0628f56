/*
 * A named registry of components that map a point seen by one camera to another camera.
 * TransformWorldPos returns the world point at the same viewport spot of the second camera, and
 * ToViewport gives coordinates in -1..1. Each instance registers under its name, or its game
 * object's name, in Awake. OnDestroy removes it only if it is still the registered one. Unknown
 * names get a lazily created dummy that falls back to the main camera for both roles.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoordinateTransformer : MonoBehaviour
{
	[SerializeField] string _name;
	[SerializeField] Camera _from;
	[SerializeField] Camera _to;

	void Awake()
	{
		if ( string.IsNullOrEmpty(_name) ) _name = name;
		transformers[_name] = this;
		if ( _from == null ) _from = Camera.main;
		if ( _to == null ) _to = Camera.main;
	}
	
	void OnDestroy()
	{
		CoordinateTransformer cur;
		// The identity check stops a destroyed duplicate from unregistering a newer instance that
		// uses the same name.
		if ( transformers.TryGetValue( _name, out cur ) && ReferenceEquals( cur, this ) ) transformers.Remove( _name );
	}

	public Vector3 TransformWorldPos( Vector3 pos )
	{
		Vector3 vp = _from.WorldToViewportPoint(pos);
		return _to.ViewportToWorldPoint(vp);
	}

	public Vector3 ToViewport( Vector3 pos )
	{
		Vector3 vp = _from.WorldToViewportPoint(pos);
		// Moves viewport 0..1 to -1..1. For example, 0.75 → 0.5 and 0 → -1.
		return vp*2f - Vector3.one;
	}

	static CoordinateTransformer savedDummy;
	static Dictionary<string,CoordinateTransformer> transformers = new Dictionary<string, CoordinateTransformer>();

	static CoordinateTransformer Dummy
	{
		get
		{
			if ( savedDummy == null )
			{
				var obj = new GameObject( "DummyTransformer" );
				// AddComponent runs Awake at once, so the dummy also registers itself under
				// "DummyTransformer".
				savedDummy = obj.AddComponent<CoordinateTransformer>();
			}
			return savedDummy;
		}
	}

	public static CoordinateTransformer GetTransformer( string name )
	{
		CoordinateTransformer ret;
		if ( ! transformers.TryGetValue(name, out ret) )
		{
			ret = Dummy;
		}
		return ret;
	}

	public static Vector3 TransformWorldPos( string name, Vector3 pos )
	{
		return GetTransformer(name).TransformWorldPos(pos);
	}

	public static Vector3 ToViewport( string name, Vector3 worldP )
	{
		return GetTransformer(name).ToViewport(worldP);
	}
}
