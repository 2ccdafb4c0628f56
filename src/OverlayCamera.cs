/*
 * On start, makes the attached camera render with _replaceShader, choosing objects by shader tag
 * _replaceTag.
 */
using UnityEngine;

public class OverlayCamera : MonoBehaviour {
    [SerializeField]
    Shader _replaceShader;

    [SerializeField]
    string _replaceTag;

    void Start() {
        var cam = GetComponent<Camera>();
        cam.SetReplacementShader(_replaceShader, _replaceTag);
    }
}
