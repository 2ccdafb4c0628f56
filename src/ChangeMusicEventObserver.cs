/*
 * On activation or a non-fast fire, tells the MusicSelector singleton either to stop _layer or to
 * play _song on it, both over _fadeTime. Deactivation and fast fires do nothing.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Change music observer")]
public class ChangeMusicEventObserver : RoomEventObserver
{
// Member Fields

	[SerializeField] MusicLayer _layer;
	[SerializeField] MusicSong _song;
	[SerializeField] float _fadeTime;
	[SerializeField] bool _stopLayer;

// Private Methods

	private void DoPlay()
	{
		if (_stopLayer)
			MusicSelector.Instance.StopLayer(_layer, _fadeTime);
		else
			MusicSelector.Instance.PlaySong(_layer, _song, _fadeTime);
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate) { if (activate) DoPlay(); }
	protected override void OnFire(bool fast) { if (!fast) DoPlay(); }
}
