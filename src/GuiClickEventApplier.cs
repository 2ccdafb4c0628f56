/*
 * Copies a VoidBinding's context and function onto the clickable, so a click calls that binding.
 */
using UnityEngine;

public class GuiClickEventApplier : GuiContentApplier {
	[SerializeField]
	private GuiClickable _clickable;

	protected override bool CanMatch(object data) {
		return data is GuiNode.VoidBinding;
	}
	protected override void DoApply(object data) {
		GuiNode.VoidBinding binding = (GuiNode.VoidBinding)data;
		_clickable.context = binding.context;
		_clickable.onclick = binding.func;
	}

}
