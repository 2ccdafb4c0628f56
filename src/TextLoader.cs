/*
 * A ScriptableObject that picks the active localization language and hands out its StringHolder.
 * Languages come from two sources: the serialized _langs list, and a JSON config file read only
 * during play. Code lookups check the config languages first. The chosen code and the global
 * substitution values live on a persistent TextLoaderState object, so they survive level loads.
 * SetLanguage and ReloadLanguage notify OnUpdated subscribers with the resulting strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SmallJson;
using IO = System.IO;

[PersistentScriptableObject]
public class TextLoader : ScriptableObject
{
	[Serializable]
	public class Language
	{
		public string code;
		public string name;
		public TextAsset file;
		public string filename;

		public string iconres;
		public string iconfile;

		/// <summary>
		/// Built on first access from the asset's bytes, or else from the file path. Clear forces
		/// the next access to rebuild it.
		/// </summary>
		private StringHolder stringHolder = null;

		public Language() {}

		public Language( string code, string filename )
		{
			this.code = code;
			this.filename = filename;
		}

		public void Clear()
		{
			stringHolder = null;
		}

		public StringHolder StringHolder
		{
			get
			{
				if ( stringHolder == null )
				{
					if ( file != null )
					{
						stringHolder = new StringHolder( file.bytes );
					}
					else if ( !string.IsNullOrEmpty(filename) )
					{
						stringHolder = new StringHolder( filename );
					}
				}
				if ( stringHolder == null )
				{
					// Logged on every access while neither a file asset nor a path is set.
					Debug.LogWarning( "lang empty: " + code );
				}
				return stringHolder;
			}
		}
	}

	public delegate void OnUpdateFunc( TextLoader texts, StringHolder current );
	public event OnUpdateFunc OnUpdated;

	[SerializeField] List<Language> _langs;
	[SerializeField] string _startLang;
	[SerializeField] string _fallbackLang;
	[SerializeField] string _configFile = "lang.json";
	[SerializeField] bool   _defaultSysLang = true;
	/// <summary>
	/// When ticked, forces CurrentLang to resolve the language again once, then turns itself off.
	/// </summary>
	[SerializeField] bool   _reload;

	List<Language> loadedLangs;
	bool hasLoadedLangs = false;

	TextLoaderState savedState;
	private Dictionary<string,string> savedGlobalValues;
	private Language savedCurrentLang = null;

	List<Language> GetLoadedLangs()
	{
		// The config is read once per instance. An empty result counts as loaded, so a missing
		// config file is not retried.
		if ( loadedLangs == null || !hasLoadedLangs )
		{
			loadedLangs = LoadConfigLangs(_configFile);
		}
		hasLoadedLangs = true;
		return loadedLangs;
	}

	static Language GetLangForCode( string code, List<Language> langs )
	{
		for ( int i = 0; i < langs.Count; i++ )
		{
			// Exact, case-sensitive match on code. The first match wins.
			if ( langs[i].code == code )
			{
				return langs[i];
			}
		}
		return null;
	}

	Language LangForCode( string code )
	{
		// A config language wins over a serialized one with the same code.
		var loaded = GetLangForCode( code, GetLoadedLangs() );
		if ( loaded != null ) return loaded;
		return GetLangForCode( code, _langs );
	}

	static List<Language> LoadConfigLangs( string filename )
	{
		var list = new List<Language>();
		// Outside play mode no config is read and the list is empty.
		if ( !Application.isPlaying )
		{
			return list;
		}
		if ( IO.File.Exists(filename) )
		{
			try
			{
				// Expects a JSON object whose values are objects with code, file, icon and name
				// fields.
				var decoded = JsonBase.Decode<JsonObject>( IO.File.ReadAllText(filename), true );
				var keys = decoded.GetKeys();
				for ( int i = 0; i < keys.Count; i++ )
				{
					var obj = decoded.GetObject( keys[i] );
					string code = obj.GetString("code");
					string file = obj.GetString("file");
					string icon = obj.GetString("icon");
					string name = obj.GetString("name");
					// Entries whose strings file does not exist are skipped.
					if ( IO.File.Exists(file) )
					{
						Language lang = new Language( code, file );
						lang.iconfile = icon;
						lang.name = name;
						list.Add( lang );
					}
				}
			}
			catch ( Exception e )
			{
				// A parse failure is logged, and the languages gathered so far are still returned.
				Debug.LogException(e);
			}
		}
		return list;
	}

	private TextLoaderState GetState()
	{
		if ( savedState == null && Application.isPlaying )
		{
			// Created only during play, so in edit mode this stays null.
			savedState = SystemRoot.FindOrMakeSystemObject<TextLoaderState>(name+"_state",false);
		}
		return savedState;
	}

	private Dictionary<string, string> GlobalValues
	{
		get
		{
			if ( savedGlobalValues == null && Application.isPlaying )
			{
				var state = GetState();
				// The dictionary is the state object's own field, so changes here are kept there.
				savedGlobalValues = state.GetVars();
			}
			return savedGlobalValues;
		}
	}

	bool ReloadLang()
	{
		// Also true when the cached language is null or is no longer in either list.
		return _reload || ( ! _langs.Contains(savedCurrentLang) && ! GetLoadedLangs().Contains(savedCurrentLang) );
	}

	private Language CurrentLang
	{
		get
		{
			if ( ReloadLang() )
			{
				savedCurrentLang = null;
				_reload = false;
			}
			if ( savedCurrentLang == null )
			{
				// Resolution order: current code, then _fallbackLang, then the first serialized
				// language.
				savedCurrentLang = LangForCode( CurrentLangCode );
				if ( savedCurrentLang == null )
				{
					savedCurrentLang = LangForCode(_fallbackLang);
					if ( savedCurrentLang == null )
					{
						savedCurrentLang = _langs[0];
					}
				}
			}
			return savedCurrentLang;
		}
	}

	void SendUpdate()
	{
		// Strings are fetched first, so subscribers get a holder with the global values already
		// applied.
		var sh = GetStrings();
		if ( OnUpdated != null )
		{
			OnUpdated.Invoke( this, sh );
		}
	}

	static string SysLangToCode( SystemLanguage lang )
	{
		// Languages not listed here map to null, which callers treat as unknown.
		switch ( lang )
		{
			case SystemLanguage.Afrikaans:
				return "af";
			case SystemLanguage.Arabic:
				return "ar";
			case SystemLanguage.Basque:
				return "eu";
			case SystemLanguage.Belarusian:
				return "be";
			case SystemLanguage.Bulgarian:
				return "bg";
			case SystemLanguage.Catalan:
				return "ca";
			case SystemLanguage.Chinese:
			case SystemLanguage.ChineseSimplified:
				return "zh-Hans";
			case SystemLanguage.ChineseTraditional:
				return "zh-Hant";
			case SystemLanguage.Czech:
				return "cz";
			case SystemLanguage.Danish:
				return "da";
			case SystemLanguage.Dutch:
				return "nl";
			case SystemLanguage.English:
				return "en-us";
			case SystemLanguage.Estonian:
				return "et";
			case SystemLanguage.Faroese:
				return "fo";
			case SystemLanguage.Finnish:
				return "fi";
			case SystemLanguage.French:
				return "fr";
			case SystemLanguage.German:
				return "de";
			case SystemLanguage.Greek:
				return "el";
			case SystemLanguage.Hebrew:
				return "he";
			case SystemLanguage.Hungarian:
				return "hu";
			case SystemLanguage.Icelandic:
				return "is";
			case SystemLanguage.Indonesian:
				return "id";
			case SystemLanguage.Italian:
				return "it";
			case SystemLanguage.Japanese:
				return "ja";
			case SystemLanguage.Korean:
				return "ko";
			case SystemLanguage.Latvian:
				return "lv";
			case SystemLanguage.Lithuanian:
				return "lt";
			case SystemLanguage.Norwegian:
				return "no";
			case SystemLanguage.Polish:
				return "pl";
			case SystemLanguage.Portuguese:
				return "pt";
			case SystemLanguage.Romanian:
				return "ro";
			case SystemLanguage.Russian:
				return "ru";
			case SystemLanguage.SerboCroatian:
				return "sr";
			case SystemLanguage.Slovak:
				return "sk";
			case SystemLanguage.Slovenian:
				return "sl";
			case SystemLanguage.Spanish:
				return "es";
			case SystemLanguage.Swedish:
				return "sv";
			case SystemLanguage.Thai:
				return "th";
			case SystemLanguage.Turkish:
				return "tr";
			case SystemLanguage.Ukrainian:
				return "uk";
			case SystemLanguage.Vietnamese:
				return "vi";
			default:
				return null;
		}
	}

	string GetStartLang()
	{
		// A recognized system language takes precedence over _startLang.
		if ( _defaultSysLang )
		{
			string sysLang = SysLangToCode( Application.systemLanguage );
			if ( ! string.IsNullOrEmpty(sysLang) )
			{
				return sysLang;
			}
		}
		return _startLang;
	}

	public string CurrentLangCode
	{
		get
		{
			var state = GetState();
			if ( state != null )
			{
				if ( string.IsNullOrEmpty(state.CurrentLang) )
				{
					// The start language is stored on first read, so later calls keep returning it
					// and do not re-check the system language.
					state.CurrentLang = GetStartLang();
				}
				return state.CurrentLang;
			}
			return GetStartLang();
		}
	}

	public void SetLanguage( string code )
	{
		var lang = LangForCode(code);
		// An unknown code logs an error and leaves the current language unchanged.
		if ( lang == null )
		{
			Debug.LogError( name + " could not load language " + code + ": Not found" );
			return;
		}
		var state = GetState();
		if ( state != null )
		{
			state.CurrentLang = code;
		}
		// This is set directly so the next CurrentLang read keeps it without resolving again.
		savedCurrentLang = lang;
		SendUpdate();
	}

	public void ReloadLanguage()
	{
		var lang = CurrentLang;
		if ( lang != null )
		{
			// Dropping the cached holder makes the next GetStrings read the language source again.
			lang.Clear();
		}
		SendUpdate();
	}

	public List<Language> GetAllLanguages()
	{
		// Serialized languages come first, then config ones. The same code can appear twice.
		var list = new List<Language>(_langs);
		list.AddRange(GetLoadedLangs());
		return list;
	}

	public int GetNumLanguages()
	{
		return _langs.Count + GetLoadedLangs().Count;
	}

	public StringHolder GetStrings()
	{
		Language lang = CurrentLang;
		if ( lang != null )
		{
			if ( lang.StringHolder == null )
			{
				Debug.LogWarning( "no lang for lang " + CurrentLangCode );
			}
			else
			{
				// Global values are pushed into the holder on each call.
				lang.StringHolder.SetGlobalValues( GlobalValues  );
			}
			return lang.StringHolder;
		}
		return null;
	}

	public StringHolder GetSystemStrings()
	{
		// Ignores the stored language choice and resolves from the operating system language, then
		// the fallback, then the current language.
		Language sysLang = LangForCode( SysLangToCode( Application.systemLanguage ) );
		// fall back to the fallback language
		if ( sysLang == null )
		{
			sysLang = LangForCode( _fallbackLang );
		}
		if ( sysLang != null )
		{
			return sysLang.StringHolder;
		}
		else
		{
			return GetStrings();
		}
	}

	public void SetGlobalValue( string key, string value )
	{
		GlobalValues[key] = value;
	}

	public void ClearGlobalValue( string key )
	{
		GlobalValues.Remove(key);
	}

	public static string GetCodeForLanguage( SystemLanguage lang )
	{
		string code = SysLangToCode(lang);
		if ( code != null ) return code;
		// Unmapped system languages default to "en-us".
		return "en-us";
	}
}
