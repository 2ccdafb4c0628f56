/// <summary>
/// Declares a read-write object context property, which IGuiOnchangeBool and IGuiOnchangeFloat
/// inherit.
/// </summary>
public interface IGuiEvent {
	object context { get; set; }
}
