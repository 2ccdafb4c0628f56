using UnityEngine;

// attach to a light to save data on it for later retrieval - can be used by mutliple instances
public class LightDataGetter : MonoBehaviour
{
	[SerializeField] private Light _light;

	private bool gotIt;
	private Color color;
	private Quaternion rotation;

	/// <summary>
	/// Captured once, at Awake or first read, whichever comes first, so later changes to the light
	/// don't alter the base values.
	/// </summary>
	private void GetIt()
	{
		if (!gotIt) {
			gotIt = true;

			if (_light == null) {
				_light = GetComponent<Light>();
			}

			color = _light.color;
			rotation = transform.localRotation;
		}
	}

	void Awake() {
		GetIt ();
	}
	
	public Color BaseColor { get { GetIt(); return color; } }
	public Quaternion BaseRot { get { GetIt(); return rotation; } }
	
	/// <summary>
	/// Reuses an existing component, so every caller shares the same base values.
	/// </summary>
	public static LightDataGetter GetLight(Light light)
	{
		LightDataGetter dat = light.GetComponent<LightDataGetter>();
		
		if(dat == null)
		{
			dat = light.gameObject.AddComponent<LightDataGetter>();
			dat._light = light;
		}
		
		return dat;
	}
}
