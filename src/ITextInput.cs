/// <summary>
/// Declares a text request by id, with default text and a completion callback, that returns a
/// TextInput.Listener, plus an IsActive flag.
/// </summary>
public interface ITextInput {
	TextInput.Listener GetText(string id, string defaultText, TextInput.OnGotStringFunc onDone);
	bool IsActive { get; }
}
