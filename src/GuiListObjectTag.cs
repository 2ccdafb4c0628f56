/*
 * Marker component: GuiListApplier treats any child carrying it as a pooled list entry. It holds
 * no data.
 */
using UnityEngine;

public class GuiListObjectTag : MonoBehaviour {
}
