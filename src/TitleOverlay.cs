/*
 * Shows a title string and hides it after _showTime seconds, through its tweener or by
 * deactivating.
 */
using UnityEngine;

public class TitleOverlay : OverlayWindow {
    [SerializeField]
    private TextLoader _textLoader;
    [SerializeField]
    private TextInterface _text;
    [SerializeField]
    private float _showTime = 1;

    [SerializeField]
    private ObjectTweener _tweener;

    private float timer;
    private bool countdown;

    public void Show(string title) {
        if(_text != null) {
            // The title is a key resolved through the loader's strings.
            _text.StringText = _textLoader.GetStrings().GetFullString(title);
        }

        if(_tweener != null) {
            _tweener.Show();
        } else {
            gameObject.SetActive(true);
        }

        timer = _showTime;
        // A zero or negative time leaves the title up until Hide is called.
        countdown = _showTime > 0;
    }

    public void Hide() {
        if(_tweener != null) {
            _tweener.Hide();
        } else {
            gameObject.SetActive(false);
        }
    }

    void Update() {
        if(!countdown) {
            return;
        }

        timer -= Time.deltaTime;
        if(timer < 0) {
            // The countdown stops before Hide so that Hide fires once.
            countdown = false;
            Hide();
        }
    }
}
