using System.Globalization;
using UnityEngine;

/// <summary>
/// Menu helpers shared by the game's menus.
/// </summary>
public static class MainMenu
{
	/// <summary>
	/// Stores each platform UI entry in the content under its key, converted by its mode. Null data
	/// leaves the content as it is.
	/// </summary>
	public static void ApplyUIData(PerPlatformData.UIData[] uiData, GuiContentData content)
	{
		if (uiData == null)
			return;
		foreach (PerPlatformData.UIData d in uiData)
		{
			switch (d.mode)
			{
				case PerPlatformData.UIDataValueMode.Int:
					content.SetValue(d.key, int.Parse(d.value, CultureInfo.InvariantCulture));
					break;
				case PerPlatformData.UIDataValueMode.Float:
					content.SetValue(d.key, float.Parse(d.value, CultureInfo.InvariantCulture));
					break;
				case PerPlatformData.UIDataValueMode.Bool:
					content.SetValue(d.key, bool.Parse(d.value));
					break;
				default:
					content.SetValue(d.key, d.value);
					break;
			}
		}
	}
}
