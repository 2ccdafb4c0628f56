/*
 * Maps an interpolation value t to a colour by sampling the gradient and applies it to the shader
 * colour property named by _colorValue, to the sprite, or to both; a null target is skipped.
 */
using UnityEngine;

public class CutsceneKeyColor : CutsceneKeyInterpolBase
{
    [SerializeField]
    SharedRendererInterface _renderer = null;
    [SerializeField]
    SpriteRenderer _sprite = null;
    [SerializeField]
    Gradient _gradient = null;
    [SerializeField]
    string _colorValue = "_Color";

    protected override void DoUpdate(float t)
    {
        Color c = _gradient.Evaluate(t);
        if(_renderer != null)
        {
            _renderer.SetColor(c, _colorValue);
        }
        if(_sprite != null)
        {
            _sprite.color = c;
        }
    }
}
