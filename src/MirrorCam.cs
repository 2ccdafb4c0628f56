/*
 * Renders a mirrored view by reflecting a camera's world-to-camera matrix across a fixed plane
 * before each cull. In Awake, the component destroys itself when render textures are unsupported
 * or the quality level is below _minQualitySetting. Subscribers to OnSetupCullList can add
 * renderers to hide from the mirror. These are disabled in OnPreCull and re-enabled in
 * OnPostRender. Culling is inverted only while this camera renders, because the reflection flips
 * triangle winding.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorCam : MonoBehaviour
{
    public delegate void CullListFunc(MirrorCam cam, UnityEngine.Plane plane, List<Renderer> outlist);

    public static event CullListFunc OnSetupCullList;

    [SerializeField]
    int _minQualitySetting = 0;
    [SerializeField]
    Vector4 _plane = new Vector4(0f, 1f, 0f, 0f);

    UnityEngine.Plane plane;

    /// <summary>
    /// Returns true if the currently rendering camera is this camera
    /// </summary>
    public bool IsActive
    {
        get
        {
            return Camera.current == cam;
        }
    }

    public UnityEngine.Plane Plane
    {
        get
        {
            return plane;
        }
    }

    Camera cam;

    List<Renderer> hidden = new List<Renderer>();

    void Awake()
    {
        plane = new UnityEngine.Plane(new Vector3(_plane.x, _plane.y, _plane.z), _plane.w);
        cam = GetComponent<Camera>();
        var q = QualitySettings.GetQualityLevel();
        if (!SystemInfo.supportsRenderTextures || q < this._minQualitySetting)
        {
            enabled = false;
            Destroy(gameObject);
        }
    }

    void OnPreCull()
    {
        if (cam != null)
        {
            var m = Matrix4x4.identity;
            var n = _plane;
            // Builds the reflection I − 2nnᵀ with a translation of −2w·n, where n is (x,y,z) of
            // _plane and w is its offset. This assumes n has unit length.
            Vector3 nProd = new Vector3(n.x * n.x, n.y * n.y, n.z * n.z);
            var d = -_plane.w * 2f;
            m.m00 = 1f - 2f * nProd.x;
            m.m01 = -2f * n.x * n.y;
            m.m02 = -2f * n.x * n.z;
            m.m03 = d * n.x;
            m.m10 = -2f * n.y * n.x;
            m.m11 = 1f - 2f * nProd.y;
            m.m12 = -2f * n.y * n.z;
            m.m13 = d * n.y;
            m.m20 = -2f * n.z * n.x;
            m.m21 = -2f * n.z * n.y;
            m.m22 = 1f - 2f * nProd.z;
            m.m23 = d * n.z;
            // The matrices are reset first so the reflection is applied to the camera's own view
            // each frame instead of piling up. Multiplying on the right reflects world points
            // before the normal view transform.
            cam.ResetWorldToCameraMatrix();
            cam.ResetProjectionMatrix();
            cam.worldToCameraMatrix *= m;
            hidden.Clear();
            if (OnSetupCullList != null)
            {
                OnSetupCullList(this, Plane, hidden);
            }
            for (var i = hidden.Count - 1; i >= 0; --i)
            {
                hidden[i].enabled = false;
            }
        }
    }

    void OnPreRender()
    {
        GL.invertCulling = true;
    }

    void OnPostRender()
    {
        GL.invertCulling = false;
        // Every hidden renderer is re-enabled and the list cleared, so renderers hidden for the
        // mirror show again in other cameras.
        for (var i = hidden.Count - 1; i >= 0; --i)
        {
            hidden[i].enabled = true;
        }
        hidden.Clear();
    }
}
