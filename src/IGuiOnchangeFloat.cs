/// <summary>
/// Adds to IGuiEvent a settable onchange callback of type GuiNode.OnFloatFunc.
/// </summary>
public interface IGuiOnchangeFloat : IGuiEvent {
	GuiNode.OnFloatFunc onchange { get; set; }
}
