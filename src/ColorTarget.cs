/*
 * Applies one color to every assigned TextMesh and SpriteRenderer, skipping null arrays and null
 * entries; iteration order doesn't matter.
 */
using UnityEngine;

public class ColorTarget : MonoBehaviour {
    [SerializeField] private TextMesh[] _texts;
    [SerializeField] private SpriteRenderer[] _sprites;

    public void SetColor(Color color) {
        if(_texts != null) {
            for(int i = _texts.Length - 1; i >= 0; i--) {
                TextMesh text = _texts[i];
                if(text != null) {
                    text.color = color;
                }
            }
        }
        if(_sprites != null) {
            for(int i = _sprites.Length - 1; i >= 0; i--) {
                SpriteRenderer sprite = _sprites[i];
                if(sprite != null) {
                    sprite.color = color;
                }
            }
        }
    }
}
