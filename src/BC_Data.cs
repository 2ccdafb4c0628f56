using UnityEngine;

/*
	BClipse - Data
	
	Frequently used settings are stored in a Data Object;
	These are memory that is shared and has a little hope of reducing memory overhead in doing so
*/

public class BC_Data: ScriptableObject {

	/// <summary>
	/// Loaded lazily from the Resources asset "BC_Data". If the asset is missing this stays null
	/// and the load is retried on every access.
	/// </summary>
	static BC_Data instance;

	[SerializeField]
	private Vector3 _gravity = Vector3.down * 3.0f;
	
	[SerializeField]
	private int _iterations = 2;
	
	[SerializeField]
	private BC_Material _defaultMaterial;

	public BC_Material DefaultMaterial {
		get {
			// Loaded on first access. It stays null if the resource is missing.
			if(_defaultMaterial == null)
				_defaultMaterial = Resources.Load<BC_Material>("BC_defaultMaterial");
				
			return _defaultMaterial;
		}
	}
	
	public Vector3 Gravity {
		get { return _gravity; }
	}
	
	public int Iterations {
		get { return _iterations; }
	}
	
	
	public static BC_Data Instance {
		get {
			if(instance == null)
				instance = Resources.Load<BC_Data>("BC_Data");
			return instance;
		}
	}
}
