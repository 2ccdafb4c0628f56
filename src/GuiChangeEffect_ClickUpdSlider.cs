/*
 * Moves a GuiSlidable one step up, or down when _incStep is false, each time the linked
 * GuiClickable raises OnClicked.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiChangeEffect_ClickUpdSlider : MonoBehaviour
{
	[SerializeField]
	private GuiClickable _value;
	[SerializeField]
	private GuiSlidable _target;
	[SerializeField]
	private bool _incStep = true;

	void Awake ()
	{
		if (_value != null) 
			_value.OnClicked += Clicked;
	}
	void OnDestroy () {
		if (_value != null) 
			_value.OnClicked -= Clicked;
	}
	
	void Clicked () {
		_target.UpdateStep(_incStep);
	}
}
