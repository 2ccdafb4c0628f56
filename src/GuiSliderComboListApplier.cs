/*
 * Binds a slider to the list's shown objects. Moving the slider picks an item, applies its data to
 * _valueNode and clicks the GuiClickable inside that item.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiSliderComboListApplier : GuiListApplier {
	[SerializeField]
	private GuiSlidable _slider;
	[SerializeField]
	private GuiNode _valueNode;
	
	void Awake() {
		if (_slider != null) {
			_slider.OnFloatChange += SliderChanged;
		}
	}
	void OnDestroy() {
		if (_slider != null) {
			_slider.OnFloatChange -= SliderChanged;
		}
	}

	private List<GameObject> currChildren;
	private void SliderChanged(float value) {
		// Truncates toward zero. With 5 shown children and value 0.6, (int)(0.6*4)=2. Out-of-range
		// results are ignored.
		int index = (int)(value*(currChildren.Count-1));
		if (index >= 0 && index < currChildren.Count) {
			if (_valueNode != null) {
				_valueNode.ApplyContent(GetActiveInData()[index], true);
			}
			GameObject child = currChildren[index];
			GuiClickable clickable = child.GetComponentInChildren<GuiClickable>();
			clickable.SendClick();
		}
	}

	protected override void DoApply(object data) {
		// currChildren and the slider range are refreshed after every apply, so they match the
		// shown items. With 5 items the range is 0..4.
		base.DoApply(data);
		currChildren = GetActiveListObjects();
		_slider.Range = new Range(0, currChildren.Count-1);
	}
}
