/*
 * Each frame until a camera named _cameraName is found, looks it up, then applies _newValue once:
 * x sets the near clip plane and y the far one, and a zero or negative component leaves that plane
 * unchanged.
 */
using UnityEngine;

public class CameraDrawDistUpdate : MonoBehaviour
{
    Camera cam;

    [SerializeField]
    string _cameraName = "Main Camera";

    [SerializeField]
    Vector2 _newValue = Vector2.zero;

    void Apply( Camera toCam)
    {
        if (_newValue.x > 0.0f)
        {
            toCam.nearClipPlane = _newValue.x;
        }

        if (_newValue.y > 0.0f)
        {
            toCam.farClipPlane = _newValue.y;
        }
    }

    void Update()
    {
        if (cam == null)
        {
            cam = TransformUtility.GetCameraByName(_cameraName);

            if (cam != null)
            {
                Apply(cam);
            }
        }
    }
}
