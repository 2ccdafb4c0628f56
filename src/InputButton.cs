/*
 * Defines one logical input button as a ScriptableObject. Its base mapping comes from the current
 * platform's input override when that has one, and otherwise from the serialized default; once a
 * player remapping exists, it takes precedence. ButtonData holds key codes and named axes and
 * answers pressed, down, up and axis queries against an IMappedInput. Remaps are saved and loaded
 * as comma-joined strings under "keys" and "axes".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[PersistentScriptableObject]
public class InputButton : ScriptableObject {
	[SerializeField] private ButtonData _baseButton;
	private ButtonData savedBaseButton;

	private ButtonData currentButton;
	/// <summary>
	/// Set once a remap exists or is being built; Data and WantsSave both read it.
	/// </summary>
	private bool isRemapped = false;
	/// <summary>
	/// Cleared in OnEnable so the platform lookup is redone each time the asset is enabled.
	/// </summary>
	private bool gotBase = false;

	[Serializable]
	public class ButtonData {
		public KeyCode[] buttons;
		public string[] axes;

		public bool IsPressed(IMappedInput input) {
			if (buttons != null) {
				for (int i = 0; i < buttons.Length; ++i) {
					if (input.GetKey(buttons[i])) {
						return true;
					}
				}
			}
			if (axes != null) {
				for (int i = 0; i < axes.Length; ++i) {
					if (input.GetButton(axes[i])) {
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Reports the key that went down through code; an axis match returns true but leaves code
		/// unchanged.
		/// </summary>
		public bool IsDown(IMappedInput input, ref KeyCode code) {
			if (buttons != null) {
				for (int i = 0; i < buttons.Length; ++i) {
					if (input.GetKeyDown(buttons[i])) {
						code = buttons[i];
						return true;
					}
				}
			}
			if (axes != null) {
				for (int i = 0; i < axes.Length; ++i) {
					if (input.GetButtonDown(axes[i])) {
						return true;
					}
				}
			}
			return false;
		}
		public bool IsUp(IMappedInput input) {
			if (buttons != null) {
				for (int i = 0; i < buttons.Length; ++i) {
					if (input.GetKeyUp(buttons[i])) {
						return true;
					}
				}
			}
			if (axes != null) {
				for (int i = 0; i < axes.Length; ++i) {
					if (input.GetButtonUp(axes[i])) {
						return true;
					}
				}
			}
			return false;
		}
		public float AxisValue(IMappedInput input) {
			if (axes != null) {
				float val = 0.0f;
				for (int i = 0; i < axes.Length; ++i) {
					float newVal = input.GetAxisValue(axes[i]);
					// Keeps the reading of largest magnitude, so -0.8 from one axis beats 0.5 from
					// another.
					if (Mathf.Abs(newVal) > Mathf.Abs(val)) {
						val = newVal;
					}
				}
				return val;
			}
			return 0.0f;
		}
		public float PressedValue(IMappedInput input) {
			return IsPressed(input) ? 1.0f : 0.0f;
		}

		public bool AddButton(KeyCode key) {
			bool madeChange = false;
			List<KeyCode> allButtons = buttons != null ? new List<KeyCode>(buttons) : new List<KeyCode>();
			if (!allButtons.Contains(key)) {
				allButtons.Add(key);
				madeChange = true;
			}
			buttons = allButtons.ToArray();
			return madeChange;
		}
		public bool AddAxis(string axis) {
			bool madeChange = false;
			List<string> allAxes = axes != null ? new List<string>(axes) : new List<string>();
			if (!allAxes.Contains(axis)) {
				allAxes.Add(axis);
				madeChange = true;
			}
			axes = allAxes.ToArray();
			return madeChange;
		}
	}

	private void OnEnable() {
		gotBase = false;
	}

	private static ButtonData GetPlatformButtonData(InputButton btn) {
		InputMappingData imd = PlatformInfo.Current.DefaultInputOverride;
		if (imd != null) {
			return imd.GetDataForButton(btn);
		}
		return null;
	}

	private ButtonData RealBase {
		get {
			if (!gotBase) {
				gotBase = true;
				savedBaseButton = GetPlatformButtonData(this);
				if (savedBaseButton == null) {
					savedBaseButton = _baseButton;
				}
			}
			return savedBaseButton;
		}
	}

	private ButtonData RealCurrent {
		get {
			// Creating an empty remap on the first write marks the button as remapped, so Data
			// returns this set from then on instead of the base.
			if (currentButton == null) {
				isRemapped = true;
				currentButton = new ButtonData();
			}
			return currentButton;
		}
	}

	public void ResetData() {
		currentButton = null;
		isRemapped = false;
	}

	public void SaveData(IDataSaver saver) {
		ButtonData data = currentButton;
		if (isRemapped && data != null) {
			KeyCode[] buttons = data.buttons;
			if (buttons != null) {
				string str = string.Empty;
				// comma starts true so no separator comes before the first entry; keys A and Space
				// are saved as "A,Space".
				bool comma = true;
				for (int i = 0; i < buttons.Length; ++i) {
					if (!comma) {
						str += ',';
					}
					comma = false;
					str += buttons[i].ToString();
				}
				saver.SaveData("keys", str);
			}
			string[] axes = data.axes;
			if (axes != null) {
				string str = string.Empty;
				bool comma = true;
				for (int i = 0; i < axes.Length; ++i) {
					if (!comma) {
						str += ',';
					}
					comma = false;
					str += axes[i];
				}
				saver.SaveData("axes", str);
			}
		}
	}

	public void LoadData(IDataSaver saver) {
		ButtonData data = new ButtonData();
		if (saver.HasData("keys")) {
			string str = saver.LoadData("keys");
			string[] pieces = str.Split(',');
			List<KeyCode> keys = new List<KeyCode>();
			for (int i = 0; i < pieces.Length; ++i) {
				try {
					// Unknown names are logged and skipped, and None is dropped, so a blank or
					// fully invalid list leaves buttons null.
					KeyCode code = (KeyCode)Enum.Parse(typeof(KeyCode), pieces[i]);
					if (code != KeyCode.None) {
						keys.Add(code);
					}
				} catch(Exception ex) {
					Debug.LogError("Error parsing KeyCode: '" + pieces[i] + "': " + ex.Message + "\n" + ex.StackTrace);
				}
			}
			if (keys.Count > 0) {
				data.buttons = keys.ToArray();
			}
		}
		if (saver.HasData("axes")) {
			string str = saver.LoadData("axes");
			string[] axes = str.Split(',');
			// An empty stored string splits into one empty piece, which counts as no axes.
			if (axes.Length > 0 && !string.IsNullOrEmpty(axes[0])) {
				data.axes = axes;
			}
		}
		// If nothing usable was loaded, any existing remap is left as it was.
		if (data.axes != null || data.buttons != null) {
			isRemapped = true;
			currentButton = data;
		}
	}

	public void AddKey(KeyCode key) {
		if (RealCurrent.AddButton(key)) {
			isRemapped = true;
		}
	}
	public void AddButton(string button) {
		if (RealCurrent.AddAxis(button)) {
			isRemapped = true;
		}
	}

	public bool WantsSave {
		get { return isRemapped; }
	}

	public ButtonData Data {
		get {
			ButtonData data;
			if (isRemapped) {
				data = currentButton ?? RealBase;
			} else {
				data = RealBase;
			}
			return data;
		}
	}

	public ButtonData DefaultData {
		get {
			return RealBase;
		}
	}
}
