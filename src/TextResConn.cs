/*
 * An asset that links to a TextLoader. GetDefTexts loads the one named "DefText" from Resources.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TextResConn : ScriptableObject
{
	[SerializeField] TextLoader _textLoader;

	public TextLoader GetTexts()
	{
		return _textLoader;
	}

	public static TextLoader GetDefTexts()
	{
		return Resources.Load<TextResConn>("DefText").GetTexts();
	}
}
