/*
 * Keeps this object at a fixed viewport depth in front of a chosen camera, over either a world
 * point or a followed transform, and turns it toward that camera. The camera is found once, by
 * name among enabled cameras, and cached. SetTarget and SetTargetPos record the target and place
 * the object at once, and Update repeats the placement every frame.
 */
using UnityEngine;

public class FaceCamPositioner : Positioner
{
	[SerializeField]
	private string _wantedCam = "Main Camera";
	[SerializeField]
	private Vector3 _upVector = Vector3.up;
	[SerializeField]
	private Vector3 _rotMask = new Vector3(1.0f, 0.0f, 1.0f);

	private Camera UseCamera
	{
		get
		{
			// Unity's null check also treats a destroyed camera as null, so the search runs again
			// then. If no enabled camera has the wanted name, the first camera found is used, or
			// Camera.current when there are none.
			if (storedCam == null)
			{
				Camera[] cams = FindObjectsOfType<Camera>();
				//enabled cam with the same name
				for (int i = 0; i < cams.Length; ++i)
				{
					if (cams[i].enabled && cams[i].name == _wantedCam)
					{
						storedCam = cams[i];
						break;
					}
				}
				
				if (storedCam == null)
				{
					if (cams.Length > 0)
					{
						storedCam = cams[0];
					}
					else
					{
						//argh fallback
						storedCam = Camera.current;
					}
				}
			}
			return storedCam;
		}
	}
	
	//dont assume this exists just because the GO does
	private Camera storedCam;
	[SerializeField]
	private float _wantedZ = 10.0f;
	
	private Transform realTrans;

	private void Awake()
	{
		realTrans = transform;
	}

	public override Vector2 RelativeScreenPos(Transform T, Vector3 P)
	{
		Camera cam = UseCamera;
		if (cam == null)
		{
			//no camera, stop dag nabbit
			return Vector2.zero;
		}
		Vector3 vp = cam.WorldToViewportPoint(P);
		// Takes the depth of T, so the screen spot of P is projected back to T's distance from the
		// camera and then made local to T; only local x and y are returned.
		vp.z = cam.WorldToViewportPoint(T.position).z;
		vp = cam.ViewportToWorldPoint(vp);
		vp = T.InverseTransformPoint(vp);
		return new Vector2(vp.x, vp.y);
	}

	private Vector3 targetPos;
	private Vector3 targetSize;
	private Transform targetTrans;
	private Vector3 targetOffset;

	public override void SetTargetPos(Vector3 worldPos, Vector2 screenSize, Vector3 screenOffset)
	{
		targetTrans = null;
		targetPos = worldPos;
		// targetSize holds the screen offset. Its x and y shift the point along the camera's right
		// and up axes, and its z is subtracted from the wanted depth in FaceCamera.
		targetSize = screenOffset;
		FaceCamera();
	}
	
	public override void SetTarget(Transform target, Vector3 offset, Vector2 screenSize, Vector3 screenOffset)
	{
		SetTargetPos(target.position, screenSize, screenOffset);
		// These are set after SetTargetPos, which clears targetTrans, so the follow target
		// survives. Later frames use target.position plus offset.
		targetTrans = target;
		targetOffset = offset;
	}
	
	private Vector3 GetTargetPos()
	{
		// Falls back to the last fixed position when the followed object is destroyed or inactive.
		if (targetTrans != null && targetTrans.gameObject.activeInHierarchy)
		{
			return targetTrans.position + targetOffset;
		}
		return targetPos;
	}

	private void FaceCamera()
	{
		Camera cam = UseCamera;
		if (cam != null)
		{
			Transform CamT = cam.transform;
			Vector3 CamU = CamT.TransformDirection(Vector3.up);
			Vector3 CamR = CamT.TransformDirection(Vector3.right);
			
			float y = targetSize.y;
			float x = targetSize.x;

			Vector3 p = cam.WorldToViewportPoint(GetTargetPos() + CamU * y + CamR * x);
			// Viewport z is distance from the camera: with _wantedZ 10 and offset z 2, the object
			// sits 8 units out along the view.
			p.z = _wantedZ - targetSize.z;
			p = cam.ViewportToWorldPoint(p);
			realTrans.position = p;
			
			Vector3 toCam = CamT.position - realTrans.position;
			Quaternion rotTo = Quaternion.LookRotation(-toCam.normalized, _upVector);
			//local eulers? it does indeed work, not sure why
			Vector3 le = rotTo.eulerAngles;
			// _rotMask scales each Euler angle; the default (1,0,1) zeroes the y angle and keeps x
			// and z.
			le.x *= _rotMask.x;
			le.y *= _rotMask.y;
			le.z *= _rotMask.z;
			realTrans.localEulerAngles = le;
		}
	}

	void Update()
	{
		FaceCamera();
	}
}
