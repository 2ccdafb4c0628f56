/*
 * A debug aid: Init places one shared instance of a Resources prefab under SystemRoot. While
 * active, it reloads the current language whenever the reload key is pressed.
 */
using UnityEngine;

namespace TextUpdating
{
public class TextHelper : MonoBehaviour
{
	[SerializeField] private TextLoader _texts;

	[SerializeField] private KeyCode _reloadKey = KeyCode.F5;

	public static void Init()
	{
		TextHelper prefab = Resources.Load<TextHelper>("Modules/TextUpdating/TextHelper");
		if(prefab != null)
		{
			// Repeated Init calls reuse the same instance.
			TextHelper helper = SystemRoot.GetSharedPrefab<TextHelper>(prefab);
			helper.Setup();
		}
		else
			Debug.LogWarning("TextHelper resource not found");
	}

	private void Setup()
	{
		Debug.Log("TextHelper object active, reload with "+_reloadKey);
	}
	
	void Update()
	{
		if(Input.GetKeyDown(_reloadKey) && _texts != null)
		{
			_texts.ReloadLanguage();
			Debug.Log("Reloaded language "+_texts.CurrentLangCode);
		}
	}
}
}
