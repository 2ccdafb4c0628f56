/*
 * Keeps this object's local X and Y scale tied to a scale source: Awake records the starting
 * scale, subscribes to the source's change event and applies its current value at once, and
 * OnDestroy unsubscribes.
 */
using System.Linq;
using UnityEngine;


public class GuiContentScaler : MonoBehaviour {
	[SerializeField] private GuiScaleSource _source;
	[SerializeField] private Vector2 _minScale = Vector2.one;
	[SerializeField] private Vector2 _scale = Vector2.one;
	[SerializeField] private Vector2 _scaleAdd = Vector2.zero;
	private Vector3 startScale;

	void Awake() {
		startScale = transform.localScale;
		if (_source != null) {
			_source.OnChange += ScaleChanged;
			ScaleChanged(_source, _source.CurrentScale);
		}
	}

	void OnDestroy() {
		if (_source != null) {
			_source.OnChange -= ScaleChanged;
		}
	}

	private void ScaleChanged(GuiScaleSource source, Vector2 scale) {
		// E.g. a source value of 2 with _scale 0.5 and _scaleAdd 0.1 gives 1.1, which _minScale
		// then floors per axis; Z keeps its starting value.
		scale = Vector2.Max(_minScale, new Vector2(_scaleAdd.x + scale.x*_scale.x, _scaleAdd.y + scale.y*_scale.y));
		Vector3 s = startScale;
		s.x *= scale.x; s.y *= scale.y;
		transform.localScale = s;
	}

}
