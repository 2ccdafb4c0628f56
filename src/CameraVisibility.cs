/*
 * Reports when spheres enter or leave a camera's view frustum, through per-sphere callbacks.
 * Static registration finds or creates one CameraVisibility per camera name and caches it in a
 * shared dictionary. If the camera does not exist yet, a placeholder object with that name keeps
 * looking for it in LateUpdate and attaches itself once it appears. Each LateUpdate rebuilds six
 * frustum planes and lets every live Tag test its sphere, firing its callback only when visibility
 * changes. Stopping a Tag clears its slot in the owner's list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraVisibility : MonoBehaviour {
    public class Tag {
        Vector3 P;
        float radius;
        VisibilityFunc func;
        CameraVisibility owner;
        /// <summary>
        /// Starts false, so the first callback fires only when the sphere first becomes visible; a
        /// sphere that begins off screen produces no call.
        /// </summary>
        bool wasVisible;

        public Tag(Vector3 P, float radius, CameraVisibility owner, VisibilityFunc func) {
            this.P = P;
            this.radius = radius;
            this.func = func;
            this.owner = owner;
        }

        public void Update(UnityEngine.Plane[] planes) {
            if(func != null && owner != null) {
                bool isInside = SphereInside(P, radius, planes);
                if(isInside != wasVisible) {
                    wasVisible = isInside;
                    func(owner.Cam, isInside);
                }
            }
        }

        /// <summary>
        /// The owner is cleared before Deregister runs, so a second Stop, or an Update during it,
        /// does nothing.
        /// </summary>
        public void Stop() {
            func = null;
            var o = owner;
            owner = null;
            if(o != null) {
                o.Deregister(this);
            }
        }
    }
          
    public delegate void VisibilityFunc(Camera cam, bool visible);

	bool getCam;
    Camera savedCam;
    UnityEngine.Plane[] savedPlanes;
    static Dictionary<string, CameraVisibility> savedlookup = new Dictionary<string, CameraVisibility>();

    /// <summary>
    /// Stopped tags leave null slots instead of being removed, so removal during the backward loop
    /// in LateUpdate does not shift indices; later registrations fill the first null slot.
    /// </summary>
    List<Tag> currentTags = new List<Tag>();

    public Tag RegisterVisibilityCallback(Vector3 P, float radius, VisibilityFunc func) {
        var tag = new Tag(P, radius, this, func);
        int idx = currentTags.IndexOf(null);
        if(idx != -1) {
            currentTags[idx] = tag;
        } else {
            currentTags.Add(tag);
        }
        enabled = true;

        return tag;
    }

    void Deregister(Tag tag) {
        int idx = currentTags.IndexOf(tag);
        if(idx != -1) {
            currentTags[idx] = null;
        }
    }

    /// <summary>
    /// Plane normals point into the frustum. A sphere is rejected only when it lies wholly behind a
    /// plane: with r=1, a distance of -0.5 still counts as inside, while -1.5 does not.
    /// </summary>
    static bool SphereInside(Vector3 P, float r, UnityEngine.Plane[] planes) {
        for(int i = planes.Length - 1; i >= 0; i--) {
            var p = planes[i];
            float distance = p.GetDistanceToPoint(P);
            if(distance < -r) {
                return false;
            }
        }

        return true;
    }

    Camera Cam {
        get {
			if (savedCam == null) {
				savedCam = GetComponent<Camera> ();
			}
            return savedCam;
        }
    }

    /// <summary>
    /// Dividing by the normal's length makes GetDistanceToPoint return distances in world units,
    /// which the radius test requires.
    /// </summary>
    static UnityEngine.Plane PlaneNorm(Vector4 p) {
        var v3 = new Vector3(p.x, p.y, p.z);
        var m = v3.magnitude;
        var p3 = v3 / m;
        return new UnityEngine.Plane(p3, p.w / m);
    }

    /// <summary>
    /// Extracts the left, right, bottom, top, near and far planes from the rows of projection ×
    /// view. The passed array is reused when it has at least six entries, which avoids allocating
    /// every frame.
    /// </summary>
    public static UnityEngine.Plane[] CalcPlanes(Camera cam, UnityEngine.Plane[] planes) {
        if(planes == null || planes.Length < 6) {
            planes = new UnityEngine.Plane[6];
        }

        var m = cam.projectionMatrix * cam.worldToCameraMatrix;
        var r = m.GetRow(3);
        planes[0] = PlaneNorm(r - m.GetRow(0));
        planes[1] = PlaneNorm(r + m.GetRow(0));
        planes[2] = PlaneNorm(r - m.GetRow(1));
        planes[3] = PlaneNorm(r + m.GetRow(1));
        planes[4] = PlaneNorm(r - m.GetRow(2));
        planes[5] = PlaneNorm(r + m.GetRow(2));
        return planes;
    }

    void LateUpdate() {
		// Only a placeholder waits for its camera. It retries by name every frame, skipping the
		// tag updates until the camera is found, then caches it and parents itself under it.
		if(getCam) {
			var cam = GetCamera(name);
			if(cam == null) {
				return;
			} else {
				savedCam = cam;
				transform.parent = cam.transform;
				getCam = false;
			}
		}
        if(currentTags.Count == 0) {
            enabled = false;
            return;
        }

        var planes = savedPlanes = CalcPlanes(Cam, savedPlanes);

        for(int i = currentTags.Count - 1; i >= 0; i--) {
            var tag = currentTags[i];
            if(tag != null) {
                tag.Update(planes);
            }
        }
    }

    static Camera GetCamera(string camName) {
        var cams = Camera.allCameras;
        for(int i = cams.Length - 1; i >= 0; i--) {
			if(cams[i].name == camName) {
				return cams[i];
			}
        }
		return null;
    }

	static CameraVisibility GetForCam(string camName) {
		var cam = GetCamera(camName);
        if(cam != null) {
            return GameObjectUtility.GetOrAddComponent<CameraVisibility>(cam.gameObject);
        }
        var go = new GameObject(camName);
		var c = go.AddComponent<CameraVisibility>();
		c.getCam = true;
		return c;
    }

    public static Tag RegVisiblityTracker(string camName, Vector3 P, float r, VisibilityFunc func) {
		CameraVisibility cam;
		// Comparing the cached component to null also catches components Unity has destroyed;
		// those entries are replaced with a fresh lookup.
		if(!savedlookup.TryGetValue(camName, out cam) || cam == null) {
			savedlookup[camName] = cam = GetForCam(camName);
		}
        if( cam != null) {
            return cam.RegisterVisibilityCallback(P, r, func);
        }
        return null;
    }
}
