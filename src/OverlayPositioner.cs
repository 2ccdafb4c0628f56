/*
 * Pins an object on screen over a world-space target. Awake finds a world camera and an optional
 * overlay camera by name and parents the object under the overlay camera on a chosen layer.
 * FaceCamera runs on each Update. It projects the target set by SetTargetPos or SetTarget through
 * the world camera and places the object at that viewport spot, at a set depth in front of the
 * overlay camera. With no overlay camera the world camera does both jobs and the object is turned
 * toward it.
 */
using UnityEngine;

public class OverlayPositioner : Positioner {
    [SerializeField]
    private int _layer = 0;
    [SerializeField]
    private bool _useSize = false;

    /// <summary>
    /// Recursive, so every descendant gets the layer too, not only the root.
    /// </summary>
    static void SetLayer(int layer, GameObject go) {
        go.layer = layer;
        Transform T = go.transform;
        for(int i = 0; i < T.childCount; ++i) {
            SetLayer(layer, T.GetChild(i).gameObject);
        }
    }

    [SerializeField]
    private string _worldCamera = "Main Camera";
    [SerializeField]
    private string _overlayCamera = "OverlayCamera";
    [SerializeField]
    private float _wantedZ = 10.0f;
    [SerializeField]
    private float _fallbackZ = 10.0f;
    [SerializeField]
    private Vector3 _upVector = Vector3.up;
    [SerializeField]
    private Vector3 _rotMask = new Vector3(1,0,1);
    private Camera mainCam;
    private Camera overlayCam;
    private Transform realTrans;

    void Awake() {
        realTrans = transform;
        Camera[] cams = FindObjectsOfType<Camera>();

        for(int i = 0; i < cams.Length; ++i) {
            if(cams[i].enabled) {
                string name = cams[i].name;

                if(name == _worldCamera) {
                    mainCam = cams[i];
                }

                if(name == _overlayCamera) {
                    overlayCam = cams[i];
                }
            }
        }

        // If no enabled camera matches the world name, the first camera found is used without the
        // enabled check, and after that Camera.current.
        if(mainCam == null) {
            if(cams.Length > 0)
                mainCam = cams[0];
            else
                mainCam = Camera.current;
        }

        if(overlayCam != null) {
            transform.parent = overlayCam.transform;
            transform.localRotation = Quaternion.identity;

            SetLayer(_layer, gameObject);
        }
    }

    /// <summary>
    /// P's viewport position under the world camera is given T's depth under the overlay camera.
    /// That point is turned back into world space and then into T's local space, and z is dropped.
    /// </summary>
    public override Vector2 RelativeScreenPos(Transform T, Vector3 P) {
        Camera cam1 = mainCam;
        Camera cam2 = overlayCam;

        if(cam1 == null) {
            return Vector2.zero;
        }

        if(cam2 == null) {
            cam2 = cam1;
        }

        Vector3 scrPos = mainCam.WorldToViewportPoint(P);
        scrPos.z = cam2.WorldToViewportPoint(T.position).z;
        Vector3 wPos = cam2.ViewportToWorldPoint(scrPos);
        Vector3 lPos = T.InverseTransformPoint(wPos);
        return new Vector2(lPos.x, lPos.y);
    }

    private Vector3 targetPos;
    private Vector3 targetSize;
    private Vector2 screenSize;
    private Transform targetTrans;
    private Vector3 targetOffset;
    public override void SetTargetPos(Vector3 worldPos, Vector2 screenSize, Vector3 screenOffset) {
        targetTrans = null;
        targetPos = worldPos;
        targetSize = screenOffset;
        // Example: screenSize (2, 1) becomes about (0.889, 0.444). With orthographicSize 5 and
        // aspect 16/9, dividing by 8.889 and 5 gives viewport margins of (0.1, 0.089).
        screenSize *= 0.25f * 16.0f / 9.0f;
        Camera sizeCam = overlayCam != null ? overlayCam : mainCam;
        screenSize.x /= sizeCam.orthographicSize * sizeCam.aspect;
        screenSize.y /= sizeCam.orthographicSize;
        this.screenSize = screenSize;
        FaceCamera();
    }

    public override void SetTarget(Transform target, Vector3 offset, Vector2 screenSize, Vector3 screenOffset) {
        // SetTargetPos clears targetTrans, so the transform and offset must be stored after it.
        SetTargetPos(target.position, screenSize, screenOffset);
        targetTrans = target;
        targetOffset = offset;
    }

    /// <summary>
    /// Falls back to the stored position, taken without the offset, when the followed object is
    /// destroyed or inactive.
    /// </summary>
    Vector3 GetTargetPos() {
        if(targetTrans != null && targetTrans.gameObject.activeInHierarchy) {
            return targetTrans.position + targetOffset;
        } else {
            return targetPos;
        }
    }

    void FaceCamera() {
        Camera worldCam = mainCam;
        if(worldCam != null) {
            Camera ovCam = overlayCam;
            float wantedZ = _wantedZ;
            if(ovCam == null) {
                ovCam = worldCam;
                wantedZ = _fallbackZ;
            }

            Transform camTrans = worldCam.transform;
            Vector3 camUp = camTrans.TransformDirection(Vector3.up);
            Vector3 camRight = camTrans.TransformDirection(Vector3.right);
            float offsetY = targetSize.y;
            float offsetX = targetSize.x;
            Vector3 p = worldCam.WorldToViewportPoint(GetTargetPos() + camUp * offsetY + camRight * offsetX);

            // Keeps p at least screenSize away from each viewport edge; with screenSize.x 0.1, a
            // p.x of 0.95 becomes 0.9.
            if(_useSize) {
                if(p.x + screenSize.x > 1) {
                    p.x = 1 - screenSize.x;
                } else if(p.x - screenSize.x < 0) {
                    p.x = screenSize.x;
                }

                if(p.y + screenSize.y > 1) {
                    p.y = 1 - screenSize.y;
                } else if(p.y - screenSize.y < 0) {
                    p.y = screenSize.y;
                }
            }

            // Viewport z is the distance from ovCam, so the object sits wantedZ units away, less
            // the offset's z.
            p.z = wantedZ - targetSize.z;
            Vector3 vp = ovCam.ViewportToWorldPoint(p);
            realTrans.position = vp;

            // Forward points from the camera toward the object; the default _rotMask of (1, 0, 1)
            // zeroes the yaw.
            if(overlayCam == null) {
                Vector3 tp = camTrans.position - realTrans.position;
                Quaternion q = Quaternion.LookRotation(-tp.normalized, _upVector);
                Vector3 euler = q.eulerAngles;
                euler.x *= _rotMask.x;
                euler.y *= _rotMask.y;
                euler.z *= _rotMask.z;

                realTrans.localEulerAngles = euler;
            }
        }
    }

    void Update() {
        FaceCamera();
    }
}
