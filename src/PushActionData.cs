/*
 * Asset of push tuning: durations, layer masks for each push mode, an effect, and two curves
 * shaping the float path. GetStartLayer and GetCheckLayer pick a mask by PushMode, and GetFloatPos
 * samples the path at a normalized time.
 */
using UnityEngine;

[PersistentScriptableObject]
public class PushActionData : ScriptableObject {
  [SerializeField]
  private AnimationCurve _timeFloatX;
  [SerializeField]
  private AnimationCurve _timeFloatY;
  [SerializeField]
  private float _pushTime = 0.5F;
  [SerializeField]
  private float _floatTime = 1.5F;
  [SerializeField]
  private float _slideTime = 0.25F;
  [SerializeField]
  private float _yScale = 1F;
  [SerializeField]
  private LayerMask _wallCheckLayer;
  [SerializeField]
  private LayerMask _floatCheckLayer;
  [SerializeField]
  private LayerMask _pushStartLayer;
  [SerializeField]
  private LayerMask _floatStartLayer;
  [SerializeField]
  private LayerMask _floatIgnoreLayer;
  [SerializeField]
  private LayerMask _slideIgnoreLayer;
  [SerializeField]
  private BaseEffect _floatEffect;

  public float PushTime {
    get {
      return _pushTime;
    }
  }
  public float FloatTime {
    get {
      return _floatTime;
    }
  }
  public float SlideTime {
    get {
      return _slideTime;
    }
  }

  public int WallCheckLayer {
    get {
      return _wallCheckLayer.value;
    }
  }
  public int FloatCheckLayer {
    get {
      return _floatCheckLayer.value;
    }
  }
  public int PushStartLayer {
    get {
      return _pushStartLayer.value;
    }
  }
  public int FloatStartLayer {
    get {
      // LayerMask converts implicitly to int, so this yields the same bits as .value in the
      // getters above.
      return _floatStartLayer;
    }
  }
  public int FloatIgnoreLayer {
    get {
      return _floatIgnoreLayer;
    }
  }
  public int SlideIgnoreLayer {
    get {
      return _slideIgnoreLayer;
    }
  }
  public BaseEffect FloatEffect {
    get {
      return _floatEffect;
    }
  }

  /// <summary>
  /// Only Float, which FloatAdjust equals, selects the float masks; Normal, and Slide and
  /// RigidAdjust that share its value, get the push and wall masks.
  /// </summary>
  public int GetStartLayer(Pushable.PushMode forMode) {
    return (forMode == Pushable.PushMode.Float ? _floatStartLayer : _pushStartLayer);
  }
  public int GetCheckLayer(Pushable.PushMode forMode) {
    return (forMode == Pushable.PushMode.Float ? _floatCheckLayer : _wallCheckLayer);
  }

  /// <summary>
  /// Moves along P0→P1 by the X curve at mu and lifts along Y by the Y curve times _yScale. Curve
  /// values of 0.5 and 0.2 with a scale of 2 give the midpoint plus 0.4·Y, and since Y is not
  /// normalized its length scales the height.
  /// </summary>
  public Vector3 GetFloatPos(Vector3 P0, Vector3 P1, Vector3 Y, float mu) {
    float x = _timeFloatX.Evaluate(mu);
    float y = _timeFloatY.Evaluate(mu) * _yScale;
    return Vector3.Lerp(P0, P1, x) + Y * y;
  }
}
