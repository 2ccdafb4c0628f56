using System.Linq;
using UnityEngine;


/// <summary>
/// Reports to listeners how much a text mesh has grown since setup, as a per-axis ratio.
/// </summary>
public class GuiScaleSource : MonoBehaviour {
	public delegate void ScaleFunc(GuiScaleSource source, UnityEngine.Vector2 newScale);
	public event ScaleFunc OnChange;

	[SerializeField] private BetterTextMesh _text;
	[SerializeField] private bool _useBaseSize;
	[SerializeField] private Vector2 _baseSize = Vector2.one;

	private Vector2 startTextSize;
	private bool isSetup = false;

	/// <summary>
	/// With a start size of 10x2 and a current size of 20x2, this gives 2x1.
	/// </summary>
	private Vector2 TextScale {
		get {
			Setup();
			Vector2 currentSize = _text.ScaledTextSize;
			return new Vector2(
				currentSize.x / startTextSize.x,
				currentSize.y / startTextSize.y);
		}
	}

	// wait to call this; the BetterTextMesh has to do some work in its Awake first, but also doesn't know how it's getting scaled if it's child to us!
	private void Setup() {
		// The start size is captured once. Later calls return early even if _text was null the
		// first time.
		if (isSetup) {
			return;
		}
		isSetup = true;
		if (_text != null) {
			if (_useBaseSize) {
				startTextSize = _baseSize;
			} else {
				startTextSize = _text.ScaledTextSize;
			}
			_text.OnTextChange += TextChanged;
			// The floor keeps the ratio finite when the text or base size is zero.
			startTextSize.x = Mathf.Max(0.000001f, startTextSize.x);
			startTextSize.y = Mathf.Max(0.000001f, startTextSize.y);
		}
	}

	void Awake() {
		// just early-setup
		Setup();
	}

	void OnDestroy() {
		if (_text != null) {
			_text.OnTextChange -= TextChanged;
		}
	}

	private void TextChanged(BetterTextMesh text) {
		if (OnChange != null) {
			OnChange(this, TextScale);
		}
	}

	public Vector2 CurrentScale {
		get { return TextScale; }
	}
}
