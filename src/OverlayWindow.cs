/*
 * Parents overlay windows under an overlay camera found by name, and reuses window instances.
 * Cameras are cached by name and looked up again once destroyed. Each camera keeps one shared
 * anchor object per anchor group, created on first use. GetPooledWindow hands back an inactive
 * pooled instance of a prefab, or instantiates and sets up a new one. Windows not made by the pool
 * set themselves up in Start. Anchor positions are offsets from the camera's centre, scaled by its
 * orthographic half extents.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlayWindow : MonoBehaviour {
    static Dictionary<string, Camera> cameraLookup = new Dictionary<string, Camera>();
    static List<CamState> camStates = new List<CamState>();

    /// <summary>
    /// Per-camera cache of group anchors, shared by every window that uses the same group on that
    /// camera.
    /// </summary>
    class CamState {
        public Camera camera;
        public Dictionary<OverlayAnchorGroup, Transform> anchorGroups = new Dictionary<OverlayAnchorGroup,Transform>();

        /// <summary>
        /// A cached anchor that has been destroyed is rebuilt and replaces its entry.
        /// </summary>
        public Transform GetAnchorGroup(OverlayAnchorGroup group) {
            Transform T;
            if(anchorGroups.TryGetValue(group, out T)) {
                if(T != null) {
                    return T;
                }
            }

            GameObject go = new GameObject(group.name + "_anchor");
            T = go.transform;
            T.parent = camera.transform;
            T.transform.localPosition = CalcAnchorPos(group.Anchor, Vector3.zero, camera);
            T.transform.localRotation = Quaternion.identity;
            if(group.DoLayout) {
                GuiHorzLayout.AddToObject(go, group.LayoutOffset, group.LayoutBase, group.LayoutAnchor);
            }
            anchorGroups[group] = T;
            return T;
        }
    }

    static Dictionary<OverlayWindow, List<OverlayWindow>> windowPool = new Dictionary<OverlayWindow, List<OverlayWindow>>();

    public static T GetPooledWindow<T>(T prefab) where T : OverlayWindow {
        List<OverlayWindow> lst;

        if(!windowPool.TryGetValue(prefab, out lst)) {
            lst = new List<OverlayWindow>();
            windowPool.Add(prefab, lst);
        }

        // Scans from the end so that RemoveAt on destroyed entries skips nothing. Only inactive
        // instances are handed out; active ones are passed over.
        for(int i = lst.Count-1; i >= 0; --i)  {
            OverlayWindow window = lst[i];

            if(window == null) {
                lst.RemoveAt(i);
            } else if(!window.gameObject.activeSelf) {
                window.gameObject.SetActive(true);
                return (T)window;
            }
        }

        // The prefab's local scale and position are applied after SetupOverlay reparents the
        // instance, so they hold relative to its new anchor parent.
        T win = GameObject.Instantiate(prefab) as T;
        win.name = prefab.name;
        win.SetupOverlay();
        win.transform.localScale = prefab.transform.localScale;
        win.transform.localPosition = prefab.transform.localPosition;
        lst.Add(win);
        return win;
    }



    [SerializeField]
    private string _overlayCamera = "OverlayCamera";

    [SerializeField]
    private bool _doAnchor = true;

    [SerializeField]
    private OverlayAnchorGroup _anchorGroup = null;


    [SerializeField]
    private Vector2 _anchor = Vector2.zero;

    private bool wasSetup;
    private Camera overlayCam;
    private Transform anchorTrans;

    public Camera GetOverlayCamera() {
        return GetCamera(_overlayCamera);
    }



    public static Camera GetCamera(string name) {
        Camera cam;
        // The cam == null check catches destroyed cameras, so a stale entry is resolved again.
        if(!cameraLookup.TryGetValue(name, out cam) || cam == null) {
            cameraLookup[name] = cam = TransformUtility.GetByName<Camera>(name);
        }
        return cam;
    }

    /// <summary>
    /// Searches newest first and returns this camera's state, or one whose camera was destroyed,
    /// which is emptied and reclaimed.
    /// </summary>
    static CamState GetCameraState(Camera cam) {
        for(int i = camStates.Count-1; i >= 0; --i) {
            CamState state = camStates[i];
            if(state.camera == cam || state.camera == null) {
                if(state.camera == null) {
                    state.anchorGroups.Clear();
                    state.camera = cam;
                }
                return state;
            }
        }

        CamState cs = new CamState();
        cs.camera = cam;
        camStates.Add(cs);
        return cs;

    }

    static CamState GetCameraState(string name) {
        Camera cam = GetCamera(name);
        if(cam != null) {
            return GetCameraState(cam);
        } else {
            return null;
        }
    }

    /// <summary>
    /// Anchor (1, 1) is the top-right of the orthographic view: with orthographicSize 5 and aspect
    /// 1.6, anchor (1, -1) gives (8, -5, 0) plus offset in camera space. When relative is set, the
    /// point takes relative's world z as viewport depth and is returned in world space.
    /// </summary>
    public static Vector3 CalcAnchorPos(Vector2 anchor, Vector3 offset, Camera cam, Transform relative = null) {
        float tan = cam.orthographicSize;
        Vector3 X = new Vector3(tan * cam.aspect, 0, 0);
        Vector3 Y = new Vector3(0, tan, 0);
        Vector3 C = X * anchor.x + Y * anchor.y + offset;
        
        if(relative == null) {
            return C;
        } else {
            Vector3 Cw = cam.transform.TransformPoint(C);
            Vector3 Cv = cam.WorldToViewportPoint(Cw);
            Cv.z = relative.position.z;
            return cam.ViewportToWorldPoint(Cv);
        }
    }

    /// <summary>
    /// The window goes under a shared group anchor, a private anchor, or the camera itself. If the
    /// camera is not found, the window stays where it is.
    /// </summary>
    void SetupOverlay() {
        wasSetup = true;
        overlayCam = GetCamera(_overlayCamera);
        if(overlayCam != null) {
            if(_anchorGroup != null) {
                var state = GetCameraState(overlayCam);
                var trans = state.GetAnchorGroup(_anchorGroup);

                transform.parent = trans;
            } else if(_doAnchor) {
                Transform trans = new GameObject(name + "_anchor").transform;
                trans.parent = overlayCam.transform;
                trans.transform.localPosition = CalcAnchorPos(_anchor, Vector3.zero, overlayCam);
                trans.transform.localRotation = Quaternion.identity;
                transform.parent = trans;
                anchorTrans = trans;
            } else {
                transform.parent = overlayCam.transform;
            }
            transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Pooled windows were set up when created; the flag keeps Start from reparenting them again.
    /// </summary>
    protected virtual void Start() {
        if(!wasSetup) {
            SetupOverlay();
        }
    }

    /// <summary>
    /// Only the private anchor is destroyed; group anchors are shared and kept.
    /// </summary>
    protected virtual void OnDestroy() {
        if(anchorTrans != null) {
            Destroy(anchorTrans.gameObject);
        }
    }

    public bool IsActive { get { return gameObject.activeInHierarchy; } }
}
