/// <summary>
/// Adds a click callback to the shared context property.
/// </summary>
public interface IGuiOnclick : IGuiEvent {
	GuiNode.OnVoidFunc onclick { get; set; }
}
