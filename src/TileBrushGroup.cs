/*
 * Empty asset type; TileBrush assets refer to one through their Group property.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TileBrushGroup : ScriptableObject {
}
