/*
 * A persistent ScriptableObject holding serialized HUD configuration: a saver, the name of the
 * variable that hides the HUD, an item path, the item message box, a default health meter, and
 * arrays of connection records. The properties and getters are read-only. The array getters hand
 * out the serialized arrays themselves, so changes callers make to them alter the asset's data.
 */
using UnityEngine;
using UnityEngine.AI;
using System;

[PersistentScriptableObject]
public class EntityHUDData : ScriptableObject {
	public SaverOwner StandardSaver { get { return _saver; } }
	public string HideHUDVar { get { return _hideHudVar; } }
	public string ShownItemsPath { get { return _shownItemsPath; } }
	public ItemMessageBox GetItemBox { get { return _getItemBox; } }
	public HealthMeterBase HealthMeter { get { return _healthMeter; } }
	[SerializeField]
	private SaverOwner _saver;
	[SerializeField]
	private string _hideHudVar;
	[SerializeField]
	private string _shownItemsPath;
	[SerializeField]
	private ItemMessageBox _getItemBox;
	[SerializeField]
	private HealthMeterBase _healthMeter;
	[SerializeField]
	private VarConnection[] _varConnects;
	[SerializeField]
	private WeaponConnection[] _weaponConnects;
	[SerializeField]
	private Button[] _buttons;
	[SerializeField]
	private SaveVarConnection[] _saveVarToggables;
	[SerializeField]
	private HealthMeterConnect[] _healthMeters;
	#region Hard spec
	/// <summary>
	/// Serializable records that pair a variable name, path, hotkey or id with the HUD prefab or
	/// meter to use for it.
	/// </summary>
	[Serializable]
	public class VarConnection {
		public string varName;
		public CounterOverlay hudPrefab;
	}
	[Serializable]
	public class WeaponConnection {
		public string varName;
		public string actionName;
		public WeaponIconOverlay hudPrefab;
	}
	[Serializable]
	public class SaveVarConnection {
		public string varPath;
		public OverlayWindow hudPrefab;
	}
	[Serializable]
	public class Button {
		public InputButton hotkey;
		public OverlayWindow buttonPrefab;
		public EntityHUDAction buttonAction;
		/// <summary>
		/// Set to true whenever a Button is constructed.
		/// </summary>
		public bool toggle = true;
	}

	[Serializable]
	public class HealthMeterConnect {
		public string id;
		public HealthMeterBase meter;
	}
	#endregion
	#region Get methods
	public VarConnection[] GetVarConnects() {
		return _varConnects;
	}
	public WeaponConnection[] GetWeaponConnects() {
		return _weaponConnects;
	}
	public Button[] GetButtons() {
		return _buttons;
	}
	public SaveVarConnection[] GetSaveVarToggables() {
		return _saveVarToggables;
	}
	/// <summary>
	/// Scans from the end, so when two entries share an id, the later one wins. Returns null when
	/// the array is null or nothing matches, and the ids are compared by string value.
	/// </summary>
	public HealthMeterBase GetHealthMeterForId(string id) {
		if (_healthMeters != null) {
			for (int i = _healthMeters.Length - 1; i >= 0; i--) {
				if (_healthMeters[i].id == id)
					return _healthMeters[i].meter;
			}
		}
		return null;
	}

	#endregion
}
