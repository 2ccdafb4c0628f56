/*
 * On enable, shows the name of the first key bound to the button; null references or an empty key
 * list leave the text unchanged.
 */
using UnityEngine;

public class ButtonTextConnector : MonoBehaviour {
    [SerializeField] private InputButton _button;
    [SerializeField] private BetterTextMesh _text;

    private void OnEnable() {
        if(_text != null && _button != null) {
            KeyCode[] code = _button.Data.buttons;
            if(code != null && code.Length > 0) {
                _text.Text = code[0].ToString();
            }
        }
    }
}
