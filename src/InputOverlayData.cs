/*
 * Maps a KeyCode or an InputButton to the sprite, label and text scale used to draw it in an
 * overlay. A lookup tries these in turn: an entry in the serialized table, the generic key sprite
 * with a one-character label for simple keys, a chained base asset, then the fallback sprite with
 * the enum name scaled to fit. The table is turned into a dictionary on first use and kept. The
 * joypad preference is cleared on enable and set by callers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class InputOverlayData : ScriptableObject
{
	/// <summary>
	/// Clears the joypad preference each time the asset is enabled, so it stays false until
	/// PreferJoypad is called.
	/// </summary>
	private void OnEnable()
	{
		this.preferJoypad = false;
	}

	private Dictionary<int, InputOverlayData.KeyData> KeyLookup
	{
		get
		{
			// Built once on first access and then reused, so later changes to _data are not picked
			// up; if two entries share a code, the later one overwrites the earlier.
			if (this.savedKeyLookup == null)
			{
				this.savedKeyLookup = new Dictionary<int, InputOverlayData.KeyData>();
				for (int i = 0; i < this._data.Length; i++)
				{
					InputOverlayData.KeyData keyData = this._data[i];
					int key = (int)keyData.code;
					this.savedKeyLookup[key] = keyData;
				}
			}
			return this.savedKeyLookup;
		}
	}

	private InputOverlayData.KeyData GetDataForKey(KeyCode key)
	{
		Dictionary<int, InputOverlayData.KeyData> keyLookup = this.KeyLookup;
		InputOverlayData.KeyData result;
		if (keyLookup.TryGetValue((int)key, out result))
		{
			return result;
		}
		return null;
	}

	public void PreferJoypad(bool prefer)
	{
		this.preferJoypad = prefer;
	}

	public bool IsSimpleKey(KeyCode key)
	{
		// These range checks rely on Unity's KeyCode values being contiguous within A–Z,
		// Alpha0–Alpha9 and Keypad0–Keypad9. Every key accepted here gets a one-character label
		// from SimpleToString.
		if (key >= KeyCode.A && key <= KeyCode.Z)
		{
			return true;
		}
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
		{
			return true;
		}
		if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
		{
			return true;
		}
		switch (key)
		{
		case KeyCode.Ampersand:
		case KeyCode.Asterisk:
		case KeyCode.Plus:
		case KeyCode.Comma:
		case KeyCode.Minus:
		case KeyCode.Period:
		case KeyCode.KeypadPeriod:
		case KeyCode.KeypadDivide:
		case KeyCode.KeypadMultiply:
		case KeyCode.KeypadMinus:
		case KeyCode.KeypadPlus:
		case KeyCode.KeypadEquals:
		case KeyCode.Colon:
		case KeyCode.Equals:
			return true;
		default:
			return false;
		}
	}

	public string SimpleToString(KeyCode key)
	{
		if ((key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) || (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9))
		{
			int num;
			if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
			{
				num = (int)(key - KeyCode.Keypad0);
			}
			else
			{
				num = (int)(key - KeyCode.Alpha0);
			}
			// Offsets the digit character from '0'; for example Keypad7 - Keypad0 = 7, and '0' + 7
			// gives "7".
			char c = '0';
			c += (char)num;
			return new string(c, 1);
		}
		switch (key)
		{
		case KeyCode.Comma:
			return ",";
		case KeyCode.Colon:
			return ":";
		case KeyCode.Ampersand:
			return "&";
		case KeyCode.Asterisk:
		case KeyCode.KeypadMultiply:
			return "*";
		case KeyCode.Period:
		case KeyCode.KeypadPeriod:
			return ".";
		case KeyCode.Plus:
		case KeyCode.KeypadPlus:
			return "+";
		case KeyCode.Minus:
		case KeyCode.KeypadMinus:
			return "-";
		case KeyCode.Equals:
		case KeyCode.KeypadEquals:
			return "=";
		case KeyCode.KeypadDivide:
			return "/";
		}
		// Letters reach this line and use the enum name, for example KeyCode.Q gives "Q".
		return key.ToString();
	}

	/// <summary>
	/// Splits a label's characters into uppercase and everything else (lowercase, digits, symbols)
	/// to estimate how wide it draws.
	/// </summary>
	private static void CountKeys(string str, out int big, out int small)
	{
		big = 0;
		small = 0;
		for (int i = 0; i < str.Length; i++)
		{
			if (char.IsUpper(str[i]))
			{
				big++;
			}
			else
			{
				small++;
			}
		}
	}

	public bool GetDataForInput(KeyCode key, out InputOverlayData.OutKeyData result)
	{
		InputOverlayData.KeyData dataForKey = this.GetDataForKey(key);
		if (dataForKey != null)
		{
			// A stored scale of zero or less counts as unset and becomes 1.
			float textScale = (dataForKey.textScale > 0f) ? dataForKey.textScale : 1f;
			result = new InputOverlayData.OutKeyData(dataForKey.icon, dataForKey.text, textScale);
			return true;
		}
		if (this._useSimpleKeys && this.IsSimpleKey(key))
		{
			string text = this.SimpleToString(key);
			result = new InputOverlayData.OutKeyData(this._keySprite, text, 1f);
			return true;
		}
		// The base asset runs its own full chain, so its table, simple keys or fallback answer
		// before this asset's fallback does.
		if (this._baseData != null && this._baseData.GetDataForInput(key, out result))
		{
			return true;
		}
		if (this._useFallback)
		{
			string text2 = key.ToString();
			int big;
			int small;
			InputOverlayData.CountKeys(text2, out big, out small);
			// The estimated width is compared with _fallbackWidth, so while that width is positive
			// the scale stays at 1 or below and only long names shrink. Example with the defaults:
			// "LeftShift" has 2 uppercase and 7 other characters, giving t = 2 + 7 × 0.214 = 3.498
			// and a scale of 3 / 3.498 ≈ 0.86. "Tab" gives 1.428, which is under 3, so its scale
			// is 1.
			float t = (float)big * this._fallbackScaleTweakBig + (float)small * this._fallbackScaleTweakSmall;
			float outit = this._fallbackWidth / Mathf.Max(this._fallbackWidth, t);
			result = new InputOverlayData.OutKeyData(this._fallbackSprite, text2, outit);
			return true;
		}
		// Nothing matched, so result holds the default value: a null sprite and null text.
		result = default(InputOverlayData.OutKeyData);
		return false;
	}

	public bool GetDataForInput(InputButton button, out InputOverlayData.OutKeyData result)
	{
		// Only the first binding is used unless joypad is preferred; a null or empty list returns
		// false.
		KeyCode[] buttons = button.Data.buttons;
		if (buttons != null && buttons.Length > 0)
		{
			KeyCode key = buttons[0];
			// Index 0 is the default. With joypad preferred, the first later binding at or above
			// JoystickButton0 wins, since joystick codes sort after keyboard codes.
			if (this.preferJoypad)
			{
				for (int i = 1; i < buttons.Length; i++)
				{
					if (buttons[i] >= KeyCode.JoystickButton0)
					{
						key = buttons[i];
						break;
					}
				}
			}
			return this.GetDataForInput(key, out result);
		}
		result = default(InputOverlayData.OutKeyData);
		return false;
	}

	[SerializeField]
	private Sprite _keySprite;

	[SerializeField]
	private Sprite _fallbackSprite;

	[SerializeField]
	private InputOverlayData.KeyData[] _data;

	/// <summary>
	/// An optional asset that is asked after this one's table and simple keys. Chained assets must
	/// not form a cycle, because each GetDataForInput calls into the next.
	/// </summary>
	[SerializeField]
	private InputOverlayData _baseData;

	private Dictionary<int, InputOverlayData.KeyData> savedKeyLookup;

	[SerializeField]
	private bool _useSimpleKeys = true;

	private bool preferJoypad;

	[SerializeField]
	private bool _useFallback = true;

	[SerializeField]
	private float _fallbackWidth = 3f;

	[SerializeField]
	private float _fallbackScaleTweakBig = 1f;

	[SerializeField]
	private float _fallbackScaleTweakSmall = 0.214f;

	[Serializable]
	public class KeyData
	{
		public KeyCode code;

		public Sprite icon;

		public string text;

		public float textScale;
	}

	public struct OutKeyData
	{
		public OutKeyData(Sprite icon, string text, float textScale)
		{
			this.icon = icon;
			this.text = text;
			this.textScale = textScale;
		}

		public Sprite icon;

		public string text;

		public float textScale;
	}
}
