/*
 * Base for components that pull one named value out of GuiContentData and apply it; Enable records
 * the owning GuiNode, and Apply skips missing values and those CanMatch rejects.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGuiContentProvider {
	GuiContentData GetContent();
}

public abstract class GuiContentApplier : MonoBehaviour
{
	[SerializeField]
	private string _dataName;

	protected GuiNode owner = null;
	public void Enable(GuiNode owner) {
		this.owner = owner;
		DoEnable (owner);
	}
	protected virtual void DoEnable(GuiNode owner) {
	}
	protected virtual bool CanMatch(object data) {
		return true;
	}
	public void Apply(GuiContentData data) {
		object value = data.GetValue(_dataName);
		if (value != null && CanMatch(value))
			DoApply(value);
	}
	protected abstract void DoApply(object data);
}
