using UnityEngine.EventSystems;
using UnityEngine;


/// <summary>
/// Implementers pass context, or themselves when it is null, to onclick.
/// </summary>
public interface IGuiOnclick
{
	GuiNode.OnVoidFunc onclick { get; set; }
	object context { get; set; }
}
