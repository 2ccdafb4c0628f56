using UnityEngine.EventSystems;
using UnityEngine;


/// <summary>
/// Implementers pass context, or themselves when it is null, to onclick.
/// Adds a click callback to the shared context property.
/// </summary>
public interface IGuiOnclick : IGuiEvent
{
	GuiNode.OnVoidFunc onclick { get; set; }
	object context { get; set; }
}
