/*
 * Shows a window from a prefab or a Resources path through the window pool; a missing resource
 * does nothing.
 */
using UnityEngine;

public class PopupOverlay {
    public static void ShowOverlay(OverlayWindow wnd) {
        OverlayWindow.GetPooledWindow(wnd);
    }

    public static void ShowOverlay(string resname) {
        OverlayWindow prefab = Resources.Load<OverlayWindow>(resname);
        if(prefab != null) {
            ShowOverlay(prefab);
        }
    }
}
