/*
 * Overlay that shows a single integer value set through SetValue.
 */
using UnityEngine;

public interface ICounterOverlay {
    void SetValue(int value);
}
