/*
 * Plays an optional sound on selection, skipped for quick selections, and an optional sound on
 * every deselection.
 */
using UnityEngine;


public class SE_Sound : GuiSelectEffect
{
	[SerializeField]
	SoundClip			_onSound;
	[SerializeField]
	SoundClip			_offSound;


	protected override void DoActivate (bool quick)
	{
		if (!quick && _onSound != null)
		{
			SoundPlayer.Instance.CreateSound (_onSound);
		}
	}

	protected override void DoDeactivate ()
	{
		if (_offSound != null)
		{
			SoundPlayer.Instance.CreateSound (_offSound);
		}
	}
}
