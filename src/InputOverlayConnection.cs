/*
 * Shows the icon and the label for a key or an input button, looked up in an InputOverlayData
 * asset that defaults to the current platform's. Both parts are hidden when there is no entry.
 * OnEnable reapplies the last button, or else the last key.
 */
using UnityEngine;

public class InputOverlayConnection : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer _sprite;
	[SerializeField]
	private TextMesh _text;
	[SerializeField]
	private InputButton _button;
	[SerializeField]
	private InputOverlayData _data;
	[SerializeField]
	private bool _useFixed;
	[SerializeField]
	private Vector3 _fixedBaseScale = Vector3.one;

	private InputOverlayData Data
	{
		get
		{
			if (_data == null)
			{
				_data = PlatformInfo.Current.DefaultInputOverlayData;
			}
			return _data;
		}
	}

	private void SetData(InputOverlayData.OutKeyData data)
	{
		if (data.icon != null)
		{
			_sprite.sprite = data.icon;
			_sprite.gameObject.SetActive(true);
		}
		else
		{
			_sprite.gameObject.SetActive(false);
		}
		
		if (!string.IsNullOrEmpty(data.text))
		{
			_text.text = data.text;
			_text.gameObject.SetActive(true);
			// The label's scale multiplies the base captured in Setup, so repeated calls don't
			// compound.
			_text.transform.localScale = baseTextScale * data.textScale;
		}
		else
		{
			_text.gameObject.SetActive(false);
		}
	}

	private void Hide()
	{
		_sprite.gameObject.SetActive(false);
		_text.gameObject.SetActive(false);
	}
	
	private bool wasSet;
	private Vector3 baseTextScale;

	private void Setup()
	{
		if (!wasSet)
		{
			// Captured once, before any scaling: either the fixed scale or the text's original
			// local scale.
			baseTextScale = _useFixed ? _fixedBaseScale : _text.transform.localScale;
			wasSet = true;
		}
	}

	private KeyCode currKey;

	public void SetKey(KeyCode key)
	{
		Setup();
		currKey = key;
		InputOverlayData.OutKeyData outData;
		if (Data.GetDataForInput(key, out outData))
		{
			SetData(outData);
		}
		else
		{
			Hide();
		}
	}
	
	public void SetButton(InputButton button)
	{
		Setup();
		_button = button;
		InputOverlayData.OutKeyData outData;
		if (Data.GetDataForInput(button, out outData))
		{
			SetData(outData);
		}
		else
		{
			Hide();
		}
	}

	private void OnEnable()
	{
		// A button wins over a key when both were set; with neither set, both parts are hidden.
		if (_button != null)
		{
			SetButton(_button);
		}
		else if (currKey != KeyCode.None)
		{
			SetKey(currKey);
		}
		else
		{
			_sprite.gameObject.SetActive(false);
			_text.gameObject.SetActive(false);
		}
	}
}
