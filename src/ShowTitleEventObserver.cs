/*
 * Shows the configured title text in a pooled TitleOverlay window, obtained for the _titleWnd
 * template, when the event activates or fires normally; fast fires show nothing.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Show Title Observer")]
public class ShowTitleEventObserver : RoomEventObserver
{
	[SerializeField]
	private TitleOverlay _titleWnd;
	[SerializeField]
	private string _title;
		
	private void DoShow()
	{
		OverlayWindow.GetPooledWindow<TitleOverlay>(this._titleWnd).Show(this._title);
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoShow();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoShow();
		}
	}
}
