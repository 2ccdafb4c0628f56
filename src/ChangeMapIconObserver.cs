/*
 * Changes an ActiveMapObject's icon on any fire, fast or not. With _changeEnabled it sets the
 * icon's enabled state to _enableValue; otherwise it sets _altIcon, or resets the alt icon when
 * _altIcon is empty. OnReset undoes whichever of the two properties this observer controls.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Change map icon observer")]
public class ChangeMapIconObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] ActiveMapObject _mapObject;
	[SerializeField] string _altIcon;
	[SerializeField] bool _changeEnabled;
	[SerializeField] bool _enableValue = true;

// RoomEventObserver Methods

	protected override void OnFire(bool fast)
	{
		if (_changeEnabled)
			_mapObject.IconEnabled = _enableValue;
		else
		{
			if (string.IsNullOrEmpty(_altIcon))
				_mapObject.ResetAltIcon();
			else _mapObject.SetAltIcon(_altIcon);
		}
	}

	protected override void OnReset()
	{
		if (_changeEnabled)
			_mapObject.ResetEnabled();
		else _mapObject.ResetAltIcon();
	}
}
