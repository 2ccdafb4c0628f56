/*
 * Plays a sound clip on every OnFloatChange of a GuiFloatChangeObject, whatever the new value,
 * hooking the event in Awake and unhooking it in OnDestroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiChangeEffect_FloatSound : MonoBehaviour
{
	[SerializeField]
	private GuiFloatChangeObject _value;
	[SerializeField]
	private SoundClip _sound;

	void Awake ()
	{
		if (_value != null) 
			_value.OnFloatChange += Changed;
		
	}
	void OnDestroy () {
		if (_value != null) 
			_value.OnFloatChange -= Changed;
	}

	void Changed (float value) {
		SoundPlayer.Instance.CreateSound(_sound, true, null);
	}
}
