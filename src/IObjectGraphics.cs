/*
 * Declares lookup of a MaterialAffector by type and of a named alternate Texture2D, which also
 * returns a value name through an out parameter.
 */
using UnityEngine;

public interface IObjectGraphics {
	MaterialAffector GetAffector(GraphicsMaterialType type);
	Texture2D GetAltTexture(string name, out string valueName);
}
