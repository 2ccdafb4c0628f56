/*
 * Stores any non-null content value as ObjectTag of a GuiNode, by default the one on the same
 * GameObject.
 */
using UnityEngine;

public class GuiTagApplier : GuiContentApplier
{
	[SerializeField]
	private GuiNode _node;

	protected override void DoEnable (GuiNode owner) {
		if (_node == null)
			_node = GetComponent<GuiNode>();
	}

	protected override void DoApply (object data) {
		_node.ObjectTag = data;
	}
}
