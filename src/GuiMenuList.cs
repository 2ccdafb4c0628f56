/*
 * A horizontal layout under its own type, adding no behaviour.
 */
using UnityEngine;


public class GuiMenuList : GuiHorzLayout {
}
