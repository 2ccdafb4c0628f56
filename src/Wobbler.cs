/*
 * Cycles material slot targetMaterial of this renderer through m, advancing every interval + 1
 * fixed steps; e.g. interval 3 swaps on every fourth FixedUpdate, wrapping back to the first
 * material after the last.
 */
using UnityEngine;

public class Wobbler : MonoBehaviour {
    public int targetMaterial;
    public Material[] m;
    public int interval = 3;
    private int timer;
    private int f;
    private Renderer render;

    private void Awake() {
        render = GetComponent<Renderer>();
    }

    private void FixedUpdate() {
        timer++;

        if (timer > interval) {
            timer = 0;
            f++;
            if (f > m.Length - 1) {
                f = 0;
            }

            Material[] mats = render.sharedMaterials;
            mats[targetMaterial] = m[f];
            render.sharedMaterials = mats;
        }
    }
}
