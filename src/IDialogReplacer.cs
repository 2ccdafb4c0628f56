/*
 * Declares two string transforms: one takes only a source string, the other also takes a name.
 */
using UnityEngine;

public interface IDialogReplacer {
	string ReplacePicture(string src);
	string ReplaceText(string src, string name);
}
