using UnityEngine;

/// <summary>
/// Clicks a GuiClickable when a direction points close enough to _dir.
/// </summary>
public class GuiDirClicker : GuiDirConsumerBase {
		
	[SerializeField]
	private GuiClickable _clickable;
	[SerializeField]
	private Vector2 _dir = Vector2.right;
	[SerializeField]
	private float _threshold = 0.15f;
	[SerializeField]
	private bool _abs = false;
		
	public override bool ConsumeDir (Vector2 dir)
	{
		// Cosine of the angle: dir (1,1) against right gives about 0.71, above the default 0.15,
		// so it clicks.
		float d = Vector2.Dot (dir.normalized, _dir.normalized);
		if (_abs)
			d = Mathf.Abs(d);
		if ((d > _threshold) && _clickable != null) {
			_clickable.SendClick();
			return true;
		}
		return false;
	}
}
