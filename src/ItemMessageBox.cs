using UnityEngine;

/// <summary>
/// The HUD's message box for a picked-up item, set up in EntityHUDData.
/// </summary>
public class ItemMessageBox : OverlayWindow
{
}
