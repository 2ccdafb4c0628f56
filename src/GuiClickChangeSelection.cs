/*
 * Turns a click on this GameObject's GuiClickable into a selection change on the nearest parent
 * GuiSelectionHandler, deferred to the next Update.
 */
using UnityEngine;

public class GuiClickChangeSelection : MonoBehaviour
{
	[SerializeField]
	private GuiSelectionObject _target;
	[SerializeField]
	private bool _fast = true;

	private GuiClickable _clicker;
	private bool doChange;

	private GuiSelectionHandler savedHandler;

	private GuiSelectionHandler Handler { get {
			// A null result is searched again next time.
			if (savedHandler == null)
				savedHandler = TransformUtility.FindInParents<GuiSelectionHandler>(transform);
			return savedHandler;
		}
	}

	void Awake () {
		_clicker = GetComponent<GuiClickable> ();
		if (_clicker != null)
			_clicker.OnClicked += Clicked;
		// Stays disabled so Update runs only for the frame after a click.
		enabled = false;
	}
	void OnDestroy() {
		if (_clicker != null)
			_clicker.OnClicked -= Clicked;
	}
	void Clicked() {
		doChange = true;
		enabled = true;
	}
	void Update() {
		enabled = false;
		if (doChange) {
			GuiSelectionHandler h = Handler;
			if (h != null && _target != null)
				h.ChangeSelection(_target, _fast);
		}
	}

}
