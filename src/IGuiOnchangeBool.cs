/// <summary>
/// Adds to IGuiEvent a settable onchange callback of type GuiNode.OnBoolFunc.
/// </summary>
public interface IGuiOnchangeBool : IGuiEvent {
	GuiNode.OnBoolFunc onchange { get; set; }
}
