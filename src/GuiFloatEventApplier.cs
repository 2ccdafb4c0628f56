/*
 * Copies a FloatBinding's function and context onto the GuiFloatChangeObject, so its value changes
 * call that binding.
 */
using UnityEngine;

public class GuiFloatEventApplier : GuiContentApplier {
	[SerializeField]
	private GuiFloatChangeObject _value;

	protected override bool CanMatch(object data) {
		return data is GuiNode.FloatBinding;
	}
	protected override void DoApply(object data) {
		GuiNode.FloatBinding binding = (GuiNode.FloatBinding)data;
		_value.onchange = binding.func;
		_value.context = binding.context;
	}

}
