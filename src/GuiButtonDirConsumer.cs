/*
 * Ignores the passed direction: returns false while any listed axis reads beyond a 0.15 dead zone
 * or any listed key is held, and true otherwise.
 */
using UnityEngine;

public class GuiButtonDirConsumer : GuiDirConsumerBase
{
	[SerializeField]
	private KeyCode[] _allowedKeys;
	[SerializeField]
	private string[] _allowedAxes;

	public override bool ConsumeDir (Vector2 dir)
	{
		if (_allowedAxes != null)
			for (int i = 0; i < _allowedAxes.Length; ++i) {
				if (Mathf.Abs(Input.GetAxisRaw(_allowedAxes[i])) > 0.15f)
					return false;
			}
		if (_allowedKeys != null)
			for (int i = 0; i < _allowedKeys.Length; ++i) {
				if (Input.GetKey(_allowedKeys[i]))
					return false;
			}
		return true;
	}
}
