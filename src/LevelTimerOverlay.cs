/*
 * Shows a named level timer as formatted text, rewriting the TextMesh only when the value differs
 * from the last one shown, which starts at -1E+10.
 */
using UnityEngine;

public class LevelTimerOverlay : OverlayWindow
{
	private void Update()
	{
		LevelTime instance = LevelTime.Instance;
		if (instance != null)
		{
			float time = instance.GetTime(this._levelTimer);
			if (time != this.oldTime)
			{
				this.oldTime = time;
				this._text.text = StringUtility.ConvertToTime(time, this._format);
			}
		}
	}

	[SerializeField]
	private string _levelTimer;

	[SerializeField]
	private string _format;

	[SerializeField]
	private TextMesh _text;

	private float oldTime = -1E+10f;
}
