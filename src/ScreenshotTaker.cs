/*
 * Renders _screenCam into a temporary render texture of the requested size and reads it back into
 * a new RGB24 texture. Listed objects and named children of the camera are hidden during the
 * render and restored afterward. Wrappers save the result as a PNG file or return PNG bytes. With
 * _captureSequence set, Update writes numbered 512×384 PNGs every _interval seconds; otherwise it
 * resets the counters and disables itself.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class ScreenshotTaker : MonoBehaviour
{
	[SerializeField]
	private Camera _screenCam;
	[SerializeField]
	private GameObject[] _objectsToHide;
	[SerializeField]
	private string[] _namedHide;

	[SerializeField]
	private bool _captureSequence;
	[SerializeField]
	private float _interval = 0.03333f;

	private int seqNum;
	private float seqTimer;

	private static ScreenshotTaker instance;
	public static ScreenshotTaker Instance
	{
		get
		{
			if (instance == null)
			{
				// Found lazily in the scene the first time it is requested.
				instance = FindObjectOfType<ScreenshotTaker>();
			}
			return instance;
		}
	}

	public Texture2D TakeScreenshot(int width, int height)
	{
		List<GameObject> hides = new List<GameObject>(_objectsToHide.Length + _namedHide.Length);
		for (int i = _objectsToHide.Length-1; i >= 0; i--)
		{
			GameObject obj = _objectsToHide[i];
			// Only objects that were active are hidden and recorded, so restoring never shows
			// something that was already hidden.
			if (obj != null && obj.activeInHierarchy)
			{
				obj.SetActive(false);
				hides.Add(obj);
			}
		}
		for (int i = _namedHide.Length-1; i >= 0; i--)
		{
			// Looks up the name, or path, under the camera's own transform.
			Transform tr = _screenCam.transform.FindChild(_namedHide[i]);
			if (tr != null && tr.gameObject.activeInHierarchy)
			{
				tr.gameObject.SetActive(false);
				hides.Add(tr.gameObject);
			}
		}
		Rect regionToReadInto = new Rect(0, 0, width, height);
		Texture2D screenShot = new Texture2D((int)regionToReadInto.width, (int)regionToReadInto.height, TextureFormat.RGB24, false);
		RenderTexture old = new RenderTexture(screenShot.width, screenShot.height, 32, RenderTextureFormat.ARGB32);
		// The camera's previous target is saved and put back, so its normal output resumes.
		RenderTexture old2 = _screenCam.targetTexture;
		_screenCam.targetTexture = old;
		_screenCam.Render();
		// ReadPixels reads from the active render texture, so the temporary target has to be
		// active at that point.
		RenderTexture.active = old;
		screenShot.ReadPixels(regionToReadInto, 0, 0);
		screenShot.Apply();
		RenderTexture.active = null;
		_screenCam.targetTexture = old2;
		// The temporary render texture is freed. The returned Texture2D belongs to the caller, who
		// must destroy it.
		Destroy(old);

		for (int i = hides.Count-1; i >= 0; i--)
		{
			hides[i].SetActive(true);
		}
		return screenShot;
	}
	public Texture2D TakeScreenshot(int width, int height, string filepath)
	{
		// Returns the texture after writing the file, so the caller still has to destroy it, as
		// the sequence capture does.
		Texture2D tex = TakeScreenshot(width, height);
		byte[] pngShot = tex.EncodeToPNG();
		File.WriteAllBytes(filepath, pngShot);
		return tex;
	}
	public byte[] TakeByteScreenshot(int width, int height)
	{
		Texture2D tex = TakeScreenshot(width, height);
		byte[] pngShot = tex.EncodeToPNG();
		Destroy(tex);
		return pngShot;
	}

	private void Update()
	{
		if (!_captureSequence)
		{
			enabled = false;
			seqTimer = 0f;
			seqNum = 0;
			return;
		}

		seqTimer += Time.deltaTime;
		if (seqTimer > _interval)
		{
			seqNum++;
			// Subtracting keeps the remainder: interval 0.0333 and timer 0.05 give one shot and
			// leave 0.0167. At most one shot is taken per frame.
			seqTimer -= _interval;
			Destroy(TakeScreenshot(512, 384, "screenseq_"+seqNum+".png"));
		}
	}
}
