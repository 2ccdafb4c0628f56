// Part of the engine stand-in: cameras. Nothing is drawn, but the projection math between world,
// viewport and screen space is real (Screen.width/height, or the target texture, give the pixel size).
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0f, 0f, 0f, 0f);
        public float depth;
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        bool aspectSet, projectionSet, viewSet;
        float _aspect;
        Matrix4x4 _projection, _view;
        Shader replacementShader;
        string replacementTag;

        /// <summary>The first enabled camera tagged MainCamera in the scene.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>The camera rendering right now; null outside Render.</summary>
        public static Camera current { get; private set; }

        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                float x0 = Mathf.Clamp01(rect.xMin), y0 = Mathf.Clamp01(rect.yMin);
                float x1 = Mathf.Clamp01(rect.xMax), y1 = Mathf.Clamp01(rect.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        public float aspect
        {
            get
            {
                if (aspectSet) return _aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspect = value; aspectSet = true; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionSet) return _projection;
                float a = aspect;
                if (orthographic)
                    return Matrix4x4.Ortho(-orthographicSize * a, orthographicSize * a, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, a, nearClipPlane, farClipPlane);
            }
            set { _projection = value; projectionSet = true; }
        }

        public void ResetProjectionMatrix() { projectionSet = false; }

        /// <summary>World to view space; the view looks down -Z, so it is the inverse camera pose with Z flipped.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (viewSet) return _view;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
            set { _view = value; viewSet = true; }
        }

        public void ResetWorldToCameraMatrix() { viewSet = false; }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        /// <summary>The world point at the given viewport position, z being its distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            Matrix4x4 inverse = projectionMatrix.inverse;
            Vector3 near = inverse.MultiplyPoint(new Vector3(nx, ny, -1f));
            Vector3 far = inverse.MultiplyPoint(new Vector3(nx, ny, 1f));
            float t = far.z != near.z ? (-position.z - near.z) / (far.z - near.z) : 0f;
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>A ray from the near plane through the given viewport position.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// Only stores the shader and tag, and nothing here reads them back; in Unity the camera
        /// then draws each object with the subshader of the replacement shader whose tag value
        /// matches.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        /// <summary>Draws nothing: sends the camera's render messages to its scripts, with current set to this camera.</summary>
        public void Render()
        {
            Camera previous = current;
            current = this;
            try
            {
                // The loop goes message by message, so every script's OnPreCull finishes before
                // any OnPreRender. Unity draws the scene between OnPreRender and OnPostRender and
                // also sends OnRenderObject and OnRenderImage, which this camera never sends.
                foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                    foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                        if (mb.isActiveAndEnabled) Engine.Call(mb, message, null);
            }
            finally { current = previous; }
        }
    }
}
