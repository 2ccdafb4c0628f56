/*
 * Copies an applied pusher state onto the pusher object, such as the "pusherState" values that
 * GuiPartialListApplier sets on its items.
 */
using UnityEngine;

public class GuiSliderPusherApplier : GuiContentApplier {
	[SerializeField]
	private GuiSliderPusherObject _pusherObject;

	protected override bool CanMatch(object data) {
		return data is GuiSliderPusherObject.EStates;
	}

	protected override void DoApply(object data) {
		GuiSliderPusherObject.EStates state = (GuiSliderPusherObject.EStates)data;
		_pusherObject.pusherState = state;
	}
}
