/*
 * Component storing reflection settings: a snap angle, 45 by default, and whether to snap to
 * center.
 */
using UnityEngine;

public class Reflective : MonoBehaviour, IColliderDependent {
  [SerializeField]
  private bool _centerSnap;
  [SerializeField]
  private float _snapAngle = 45F;

  public float SnapAngle {
    get {
      return _snapAngle;
    }
  }
  public bool CenterSnap {
    get {
      return _centerSnap;
    }
  }
}
