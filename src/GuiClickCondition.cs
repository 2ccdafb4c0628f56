/*
 * Gates clicks: DoCheck's result is flipped when _invert is set, and Check passes for a null
 * array, skipping null entries, only if every condition passes.
 */
using UnityEngine.EventSystems;
using UnityEngine;


public abstract class GuiClickCondition : MonoBehaviour
{
	[SerializeField]
	private bool _invert;

	protected abstract bool DoCheck();
	private bool CheckCond() {
		return DoCheck() ^ _invert;
	}
	public static bool Check(GuiClickCondition[] cond) {
		if (cond != null) {
			for (int i = 0; i < cond.Length; ++i) {
				GuiClickCondition c = cond[i];
				if (c != null && !c.CheckCond())
					return false;
			}
		}
		return true;
	}
}
