/*
 * Lays a layout group's children out in a line at a fixed step, shifted back by a fraction of the
 * line's length set by the anchor; AddToObject attaches and configures one from code.
 */
using System.Collections.Generic;
using UnityEngine;


public class GuiHorzLayout : GuiLayoutGroup {
	[SerializeField] private float _anchor = 0.0f;
	[SerializeField] private Vector3 _offset = Vector3.zero;
	[SerializeField] private Vector3 _startPos = Vector3.zero;

	override protected void ListUpdated(List<GuiLayoutObject> allObjects) {
		Vector3 startPos = _startPos;
		// Anchor 0.5 with three children moves back 1.5 steps, putting them at -1.5, -0.5 and 0.5
		// offsets from _startPos.
		startPos -= _anchor * _offset * allObjects.Count;
		for (int i = 0; i < allObjects.Count; ++i) {
			allObjects[i].transform.localPosition = startPos + _offset*i;
		}
	}

	public static void AddToObject(GameObject obj, Vector3 offset, Vector3 startPos, float anchor) {
		GuiHorzLayout horzLayout = obj.AddComponent<GuiHorzLayout>();
		horzLayout._offset = offset;
		horzLayout._startPos = startPos;
		horzLayout._anchor = anchor;
	}
}
