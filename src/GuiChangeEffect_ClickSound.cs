/*
 * Plays a sound clip on each OnClicked from a GuiClickable, subscribing in Awake and unsubscribing
 * in OnDestroy so no handler outlives the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GuiChangeEffect_ClickSound : MonoBehaviour
{
	[SerializeField]
	private GuiClickable _value;
	[SerializeField]
	private SoundClip _sound;
	
	void Awake ()
	{
		if (_value != null) 
			_value.OnClicked += Clicked;
		
	}
	void OnDestroy () {
		if (_value != null) 
			_value.OnClicked -= Clicked;
	}
	
	void Clicked () {
		SoundPlayer.Instance.CreateSound(_sound, true, null);
	}
}
