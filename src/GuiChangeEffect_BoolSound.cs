/*
 * Plays one of two sound clips when a GuiBoolChangeObject raises OnBoolChange, subscribing in
 * Awake and unsubscribing in OnDestroy, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiChangeEffect_BoolSound : MonoBehaviour
{
	[SerializeField]
	private GuiBoolChangeObject _value;
	[SerializeField]
	private SoundClip _trueSound;
	[SerializeField]
	private SoundClip _falseSound;

	void Awake ()
	{
		if (_value != null) 
			_value.OnBoolChange += Changed;
		
	}
	void OnDestroy () {
		if (_value != null) 
			_value.OnBoolChange -= Changed;
	}

	void Changed (bool value) {
		// A missing clip for the new value means no sound.
		if (value && _trueSound != null) {
			SoundPlayer.Instance.CreateSound(_trueSound, true, null);
		} else if (!value && _falseSound != null) {
			SoundPlayer.Instance.CreateSound(_falseSound, true, null);
		}
	}
}
