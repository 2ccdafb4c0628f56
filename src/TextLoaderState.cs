/*
 * A persistent scene object that keeps the selected language code and the global text values
 * across level loads.
 */
using UnityEngine;
using Collections = System.Collections.Generic;

public class TextLoaderState : MonoBehaviour
{
	string currentLang;
	Collections.Dictionary<string, string> currentVars =
		new Collections.Dictionary<string,string>();

	void Awake()
	{
		// Keeps this object alive when scenes change, so the language choice is kept.
		DontDestroyOnLoad( this );
	}

	public Collections.Dictionary<string,string> GetVars()
	{
		return currentVars;
	}

	public string CurrentLang
	{
		get { return currentLang; }
		set { currentLang = value; }
	}
}
