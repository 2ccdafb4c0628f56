/*
 * For each MirrorCam cull-list setup, adds this renderer to the output list when the point at
 * position plus _pointOffset lies on the plane's negative side and the renderer is enabled. The
 * handler is attached to a static event in Awake, so it is detached in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorIgnoreObject : MonoBehaviour
{
	[SerializeField]
	private Vector3 _pointOffset = Vector3.zero;
	
	private Renderer myRenderer;
	private Transform myTrans;

	private void Awake()
	{
		myRenderer = GetComponent<Renderer>();
		myTrans = transform;
		MirrorCam.OnSetupCullList += TestPlane;
	}
	private void OnDestroy()
	{
		MirrorCam.OnSetupCullList -= TestPlane;
	}

	private void TestPlane(MirrorCam cam, UnityEngine.Plane plane, List<Renderer> outlist)
	{
		Vector3 p = myTrans.position + _pointOffset;
		bool side = plane.GetSide(p);
		if (!side && myRenderer.enabled)
		{
			outlist.Add(myRenderer);
		}
	}
}
