/*
 * Places a layout group's sorted children on a grid, filling _gridWrap columns along _gridX before
 * starting the next row along _gridY.
 */
using System.Collections.Generic;
using UnityEngine;


public class GuiGridLayout : GuiLayoutGroup {
	[SerializeField] private Vector3 _startPos = Vector3.zero;
	[SerializeField] private Vector3 _gridX = Vector3.right;
	[SerializeField] private Vector3 _gridY = Vector3.down;
	[SerializeField] private int _gridWrap = 4;

	override protected void ListUpdated(List<GuiLayoutObject> allObjects) {
		for (int i = 0; i < allObjects.Count; ++i) {
			// With a wrap of 4, index 5 lands at column 1, row 1.
			allObjects[i].transform.localPosition =
				_startPos +
				_gridX*(i % _gridWrap) +
				_gridY*(i / _gridWrap);
		}
	}
}
