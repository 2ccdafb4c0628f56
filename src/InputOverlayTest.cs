/*
 * On each GUI key-down event with a real key code, logs whether _data treats the key as simple and
 * the string _data gives for it.
 */
using UnityEngine;

public class InputOverlayTest : MonoBehaviour {
    [SerializeField]
    InputOverlayData _data;

    void TestKey(KeyCode key) {
        bool simple = _data.IsSimpleKey(key);
        string str = _data.SimpleToString(key);
        Debug.Log("testing " + key + ",  simple: " + simple + ", str: " + str);
    }

    void OnGUI() {
        if (Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None) {
            TestKey(Event.current.keyCode);
        }
    }
}
