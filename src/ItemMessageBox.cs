using UnityEngine;

/// <summary>
/// The HUD's message box for a picked-up item, set up in EntityHUDData: shows the localized
/// message the HUD gives it and hides itself after its show time.
/// </summary>
public class ItemMessageBox : EntityOverlayWindow
{
	[SerializeField]
	private TextLoader _textLoader;
	[SerializeField]
	private TextInterface _text;
	[SerializeField]
	private float _showTime = 2;

	private float timer;

	protected override void DoShow(Entity ent, string arg)
	{
		if (_text != null)
			_text.StringText = _textLoader.GetStrings().GetFullString(arg);
		timer = _showTime;
	}

	void Update()
	{
		timer -= Time.deltaTime;
		if (timer < 0)
			Hide();
	}
}
