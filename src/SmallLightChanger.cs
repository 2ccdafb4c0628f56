/*
 * Fades a light's colour over _changeTime toward the colour of the topmost SmallLightTag carrying
 * _changerTag, or back to the base colour read in Awake when no such tag is enabled.
 */
using UnityEngine;

public class SmallLightChanger : UpdateBehaviour, IUpdatable {
    [SerializeField]
    private string _changerTag = "main";
    [SerializeField]
    private float _changeTime = 0.25f;
    [SerializeField]
    private Light _target;

    private Color baseColor;

    private Color startColor;
    private Color endColor;
    private float timer;
    private SmallLightTag currTag;

    void IUpdatable.UpdateObject() {
        if (_target == null) {
            return;
        }

        SmallLightTag top = SmallLightTag.GetTopTag(_changerTag);

        // Casting to object compares references, so any change of top tag restarts the fade from
        // the light's current colour.
        if ((object)top != currTag) {
            currTag = top;
            startColor = _target.color;

            if (top == null) {
                endColor = baseColor;
            } else {
                endColor = top.Color;
            }

            timer = _changeTime;
        }

        if (timer > 0) {
            timer -= Time.deltaTime;

            // lerp falls from 1 to 0, moving the colour from startColor to endColor.
            float lerp = Mathf.Clamp01(timer / _changeTime);

            _target.color = Color.Lerp(endColor, startColor, lerp);
        }
    }

    void Awake() {
        if (_target != null) {
            LightDataGetter dat = LightDataGetter.GetLight(_target);
            baseColor = dat.BaseColor;
        }
    }
}
