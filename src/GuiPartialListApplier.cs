/*
 * Shows a window of _itemsPerView items from a longer list and scrolls it with a float from
 * _slideValue. DoApply resets the window to the start and sets the slider's range and step. A
 * slide change maps its value to a start index, redraws the window and asks the nearest
 * GuiSelectionHandler above to reselect. Every shown item first gets a "pusherState" value that
 * marks the top and bottom edges of the window.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiPartialListApplier : GuiListApplier {
	[SerializeField]
	private int _itemsPerView = 3;
	[SerializeField]
	private int _itemsPerSlide = 1;
	[SerializeField]
	private GuiFloatChangeObject _slideValue;
	[SerializeField]
	private int _pushersRow = 1;

	void Awake() {
		if (_slideValue != null) {
			_slideValue.OnFloatChange += SlideUpdated;
		}
	}
	void OnDestroy() {
		if (_slideValue != null) {
			_slideValue.OnFloatChange -= SlideUpdated;
		}
	}

	private GuiSelectionHandler handler;
	/// <summary>
	/// Example with 10 items, 3 per view, value 0.5: 0.5*7=3.5 rounds to start index 4. With
	/// _itemsPerSlide 2, the integer division (10-3)/2=3 gives scount 4, and the index is
	/// round(0.5*4*2)=4. Max(0, ...) keeps the index at zero or above when the list is shorter than
	/// the view.
	/// </summary>
	private void SlideUpdated(float value) {
		if (currentFullList != null) {
			float v = Mathf.Max(0, (value)*(currentFullList.Count-_itemsPerView));
			int next = Mathf.RoundToInt(v);
			if (_itemsPerSlide > 1) {
				float scount = Mathf.Ceil(1.0f+(currentFullList.Count-_itemsPerView)/_itemsPerSlide);
				next = Mathf.RoundToInt(Mathf.Max(0, (value)*scount*_itemsPerSlide));
			}
			// Redraws only when the start index changes, so small slider moves within one step
			// cost nothing.
			if (next != currIndex) {
				currIndex = next;
				ApplyPartialList(currentFullList, next, _itemsPerView);
				if (handler == null) {
					handler = TransformUtility.FindInParents<GuiSelectionHandler>(transform);
				}
				handler.Reselect();
			}
		}
	}

	private int currIndex;
	private List<GuiContentData> currentFullList;
	/// <summary>
	/// Copies the slice from start up to min(start+num, Count). Every item's pusherState is reset
	/// to None before the edges are marked.
	/// </summary>
	private void ApplyPartialList(List<GuiContentData> list, int start, int num) {
		List<GuiContentData> displayList = new List<GuiContentData>(num);
		int end = Mathf.Min(start+num, list.Count);
		for (int i = start; i < end; i++) {
			displayList.Add(list[i]);
		}
		foreach (GuiContentData data in displayList) {
			data.SetValue("pusherState", GuiSliderPusherObject.EStates.None);
		}
		if (_itemsPerView > 1) {
			if (_pushersRow > 1) {
				// bstart is the first index of the last row. With _pushersRow 2 and 5 shown items,
				// bstart=(4/2)*2=4, so items 0-1 get Up and item 4 gets Down. A single row (bstart
				// 0) marks every item Both.
				int bstart = ((displayList.Count-1)/_pushersRow)*_pushersRow;
				if (bstart <= 0) {
					for (int i = 0; i < displayList.Count; i++) {
						displayList[i].SetValue("pusherState", GuiSliderPusherObject.EStates.Both);
					}
				} else {
					end = Mathf.Min(_pushersRow, displayList.Count);
					for (int i = 0; i < end; i++) {
						displayList[i].SetValue("pusherState", GuiSliderPusherObject.EStates.Up);
					}
					for (int i = bstart; i < displayList.Count; i++) {
						displayList[i].SetValue("pusherState", GuiSliderPusherObject.EStates.Down);
					}
				}
			} else if (displayList.Count > 0) {
				displayList[0].SetValue("pusherState", GuiSliderPusherObject.EStates.Up);
				displayList[displayList.Count-1].SetValue("pusherState", GuiSliderPusherObject.EStates.Down);
			}
		} else if (displayList.Count > 0) {
			displayList[0].SetValue("pusherState", GuiSliderPusherObject.EStates.Both);
		}
		ApplyList(displayList);
	}

	protected override void DoApply(object data) {
		List<GuiContentData> list = (List<GuiContentData>)data;
		// currIndex is reset before SetValue(0, ...). If that call triggers SlideUpdated, value 0
		// maps to index 0, so no second redraw happens.
		currIndex = 0;
		ApplyPartialList(list, 0, _itemsPerView);
		currentFullList = list;
		if (_slideValue != null) {
			_slideValue.SetValue(0, true);
			GuiSlidable aSlidable = _slideValue as GuiSlidable;
			if (aSlidable != null) {
				if (_itemsPerSlide > 1) {
					float scount = Mathf.Ceil(1.0f+(currentFullList.Count-_itemsPerView)/_itemsPerSlide);
					aSlidable.Range = new Range(0f, Mathf.Max(1f, scount));
					aSlidable.Step = 1f;
				} else {
					// Example: 10 items with 3 per view give a range of 0..7. A list no longer
					// than the view still gets at least 0..1.
					aSlidable.Range = new Range(0, Mathf.Max(1f, (currentFullList.Count-_itemsPerView)));
					aSlidable.Step = 1f;
				}
			}
		}
	}

}
