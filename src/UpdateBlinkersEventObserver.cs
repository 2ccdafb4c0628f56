/*
 * Rechecks all overlay blinkers when the observed trigger activates or the action fires normally;
 * deactivation and fast fires are ignored.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Update blinkers observer")]
public class UpdateBlinkersEventObserver : RoomEventObserver
{
    protected override void OnActivate(bool activate)
    {
        if (activate)
            OverlayBlinker.CheckAllBlinkers();
    }

    protected override void OnFire(bool fast)
    {
        if (!fast)
            OverlayBlinker.CheckAllBlinkers();
    }
}
