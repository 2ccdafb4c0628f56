/*
 * Writes a map-marker entry into the saver at "/local/markers" when the room event fires
 * (non-fast) or activates. The key comes from MarkerVar, which falls back to the object's name
 * when _useDefaultName is set and _markerVar is empty. The stored value is the marker name, with
 * "." and the alt icon appended if _altIcon is set. ShouldWrite decides whether an existing entry
 * may be replaced.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Activate map marker observer")]
public class ActivateMapMarkerEventObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] SaverOwner _saver;
	[SerializeField] bool _useDefaultName;
	[SerializeField] string _markerVar;
	[SerializeField] string _markerName;
	[SerializeField] string _altIcon;
	[SerializeField] bool _override;
	[SerializeField] string[] _overrideAlts;

// Private Methods

	string MarkerVar { get {
		if (_useDefaultName && string.IsNullOrEmpty(_markerVar))
			return name;
		else return _markerVar;
	} }

	bool ShouldWrite(IDataSaver saver)
	{
		string marker = MarkerVar;
		if (saver.HasData(marker))
		{
			if (_override)
				return true;
			else if (_overrideAlts != null)
			{
				string prev = saver.LoadData(marker);
				// Only the text after the last dot is compared with _overrideAlts; e.g. a stored
				// "cave.open" with alts {"open"} is overwritten, while a stored "cave" with no dot
				// gives an empty ending.
				int dotIdx = prev.LastIndexOf('.');
				string ending = string.Empty;
				if (dotIdx != -1)
					ending = prev.Substring(dotIdx + 1);

				//see if we match the ending of any of the alts
				for (int i = _overrideAlts.Length - 1; i >= 0; i--)
					if (_overrideAlts[i] == ending)
						return true;
			}

			return false;
		}

		return true;
	}

	void DoSetMarker()
	{
		IDataSaver saver = _saver.GetSaver("/local/markers", false);
		if (ShouldWrite(saver))
		{
			string marker = MarkerVar;
			string markerVal;

			string markerName = !string.IsNullOrEmpty(_markerName) ? _markerName : marker;
			if (string.IsNullOrEmpty(_altIcon))
				markerVal = markerName;
			else markerVal = markerName + '.' + _altIcon;
			
			saver.SaveData(marker, markerVal);
		}
	}
	
// RoomEventObserver Methods

	protected override void OnFire(bool fast) { if (!fast) DoSetMarker(); }
	protected override void OnActivate(bool activate) { if (activate) DoSetMarker(); }
}
