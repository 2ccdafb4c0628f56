/*
 * Blends a light's color and local rotation toward target values during the shared interpolation.
 * Setup runs once, on Awake or on first use of any accessor property. If no light is assigned, it
 * takes the first directional light returned, and when the base flags are set it replaces the
 * serialized targets with the light's stored base values. DoStartInterpolation captures the
 * light's current color and rotation, DoInterpolate blends from those toward the targets, and
 * DoFinishInterpolation sets the targets directly.
 */
using UnityEngine;

public class LightInterpolator : GeneralInterpolator
{
	[SerializeField] private Light _target;

	[SerializeField] private Color _targetColor = Color.white;
	[SerializeField] private bool _useBaseColor = true;
	[SerializeField] private Vector3 _targetRotation = Vector3.zero;
	[SerializeField] private bool _useBaseRotation = true;

	private bool isSetup;

	private void Setup()
	{
		if (isSetup) {
			return;
		}
		// The flag is set before the lookup. When no light is found, the warning is logged once,
		// the search is not repeated, and the hooks see a null light and do nothing.
		isSetup = true;

		if (_target == null) {
			// find a light
			Light[] all = Light.GetLights (LightType.Directional, -1);

			if (all.Length > 0) {
				_target = all [0];
			} else {
				Debug.LogWarning ("LightInterpolator " + name + " has no light", this);
				return;
			}
		}

		// The base values are captured once by LightDataGetter on first access. Later
		// interpolations therefore return to the light's original color and rotation even after
		// earlier runs have changed it.
		LightDataGetter get = LightDataGetter.GetLight (_target);
		
		if (_useBaseColor) {
			_targetColor = get.BaseColor;
		}
		if (_useBaseRotation) {
			_targetRotation = get.BaseRot.eulerAngles;
		}
	}

	private Vector3 TargetRotation { get { Setup(); return _targetRotation; } }
	private Color TargetColor { get { Setup(); return _targetColor; } }
	private Light Target { get { Setup(); return _target; } }

	void Awake() {
		Setup ();
	}

	private Quaternion startRot, endRot;
	private Color startColor, endColor;

	protected override void DoStartInterpolation (bool isIn)
	{
		Light light = Target;

		if (light == null) {
			return;
		}

		startRot = light.transform.localRotation;
		endRot = Quaternion.Euler (TargetRotation);

		startColor = light.color;
		endColor = TargetColor;
	}

	protected override void DoFinishInterpolation (bool isIn, bool isTransition)
	{
		Light light = Target;

		if (light == null) {
			return;
		}

		light.color = _targetColor;
		light.transform.localRotation = Quaternion.Euler (TargetRotation);
	}

	protected override void DoInterpolate (float t)
	{
		Light light = Target;
		
		if (light == null) {
			return;
		}

		light.color = Color.Lerp (startColor, endColor, t);
		// For example, t = 0.5 gives the rotation halfway along the shortest arc between the
		// captured and target rotations.
		light.transform.localRotation = Quaternion.Slerp (startRot, endRot, t);
	}
}
