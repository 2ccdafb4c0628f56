/*
 * Delivers a click, once all attached GuiClickConditions pass, first to OnClicked subscribers and
 * then to the onclick callback with context, or itself when context is null.
 */
using UnityEngine;

public class GuiClickable : MonoBehaviour, IGuiEvent, IGuiOnclick
{
	public delegate void OnClickFunc();
	
	public event OnClickFunc OnClicked;

	[SerializeField]
	private GuiClickCondition[] _conditions;

	public GuiNode.OnVoidFunc onclick { get; set; }

	public object context { get; set; }

	public void SendClick() {
		if (!GuiClickCondition.Check(_conditions))
			return;
		
		if (OnClicked != null)
				OnClicked ();
		if (onclick != null) {
			onclick(context ?? this);
		}
	}
}
