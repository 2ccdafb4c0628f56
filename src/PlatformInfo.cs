/*
 * Picks the platform configuration asset that applies at runtime and serves it through a lazily
 * built singleton. PlatformInfo.Current loads the "PlatformData" resource, which prefers a
 * "Platforms/Current" resource, then the entry listing the running platform, then its default
 * asset; without that resource a fresh PerPlatformData with field defaults is wrapped instead.
 * Most properties read straight through to the asset. HUD, input mapping and overlay resources are
 * loaded on first access and cached. Initialize runs module init functions before the asset's own
 * init function names, once per instance.
 */
using System;
using UnityEngine;

#region System data
[Serializable] public class PlatformPlayerSettings {
	[SerializeField] private bool showLauncher = true;
	//all settings are private, use a property instead of fields!
}

[PersistentScriptableObject]
public class PerPlatformData : ScriptableObject {
	public SaveMode fileSaveMode = SaveMode.Text;
	public FilesystemData filesystemData;
	public string filesystemClassName, clouderClassName, rumbleDeviceName;
	public string achievementSinkName, leaderboardImplName, statsUplinkName, presenceSinkName, gamestatsSinkName;
	public string hudDataResource;
	public string inputDataResource, inputOverlayDataResource;
	public string inputTextClassName;
	public bool allowFastSceneLoad;
	
	public string[] initFuncs;
	
	public ModuleDefinition[] modules;
	
	public PlatformPlayerSettings playerSettings;

	public bool allowMouseInput = true;

	public PerUIData[] uidata;
	
	public DebugCodeData debugCode;

	[Serializable] public class UIData {
		public string key;
		public string value;
		public UIDataValueMode mode;
	}

	[Serializable] public class PerUIData {
		public string menuid;
		public UIData[] data;
	}

	[Serializable] public class DebugCodeData {
		public bool useOverride = false;
		public KeyCode startCode;
		public KeyCode[] sequence;
	}
	
	//Enums
	[Serializable] public enum SaveMode { Text, Binary }
	[Serializable] public enum UIDataValueMode { String, Int, Float, Bool }
}

[PersistentScriptableObject]
public class PlatformData : ScriptableObject {
	[Serializable] public class Data {
		public RuntimePlatform[] platforms;
		public PerPlatformData data = null;
	}

	[SerializeField] private Data[] _data;
	[SerializeField] private PerPlatformData _default = null;

	/// <summary>
	/// Scans entries in order and returns the first whose platform list holds the platform, so a
	/// platform listed twice resolves to the earlier entry. A match whose data is null returns
	/// null, which GetDataForPlatform treats like no match and answers with the default.
	/// </summary>
	private PerPlatformData FindData(RuntimePlatform platform) {
		for(int i = 0; i < _data.Length; ++i) {
			if(Array.IndexOf(_data[i].platforms, platform) != -1) {
				return _data[i].data;
			}
		}
		return null;
	}
	
	public PerPlatformData GetDataForPlatform(RuntimePlatform platform) {
		PerPlatformData data = FindData(platform);
		if(data != null) { return data; }
		return _default;
	}
	
	/// <summary>
	/// A "Platforms/Current" resource wins over any platform lookup, so the warning is only logged
	/// when falling back to Application.platform.
	/// </summary>
	public PerPlatformData GetCurrentData() {
		PerPlatformData d = Resources.Load<PerPlatformData>("Platforms/Current");
		
		if(null != d) { return d; }
		
		Debug.LogWarning("No current platform");
		
		RuntimePlatform plat = GetCurrentPlatform();
		return GetDataForPlatform(plat);
	}
	
	public static RuntimePlatform GetCurrentPlatform() {
		return Application.platform;
	}
}
#endregion

public class PlatformInfo {
	private PerPlatformData data;
	/// <summary>
	/// Set from Application.platform when the instance is built, even when the data came from the
	/// "Platforms/Current" resource rather than the platform lookup.
	/// </summary>
	private RuntimePlatform loadedTgt;
	private bool isInited = false;

	private EntityHUDData loadedHudData;
	private InputMappingData loadedMappingData;
	private InputOverlayData loadedInputOverlayData;

	/// <summary>
	/// ReloadInstance uses this to rebuild the singleton. UnityEngine.Object overloads ==, so a
	/// destroyed asset also counts as no data.
	/// </summary>
	public bool HasData { get { return data != null; } }
	public string DataResName { get { return data.name; } }
	public RuntimePlatform LoadedTargetPlatform { get { return loadedTgt; } }
	private PlatformInfo(PerPlatformData data, RuntimePlatform loadedTgt) {
		this.data = data;
		this.loadedTgt = loadedTgt;
	}

	public bool AllowFastSceneLoad { get { return data.allowFastSceneLoad; } }
	public PerPlatformData.SaveMode FileSaveMode { get { return data.fileSaveMode; } }
	public FilesystemData FilesystemData { get { return data.filesystemData; } }
	public string FilesystemClassName { get { return data.filesystemClassName; } }
	public string ClouderClassName { get { return data.clouderClassName; } }
	public string RumbleDeviceName { get { return data.rumbleDeviceName; } }
	public string AchievementSinkName { get { return data.achievementSinkName; } }
	public string LeaderboardImplName { get { return data.leaderboardImplName; } }
	public string StatsUplinkName { get { return data.statsUplinkName; } }
	public string PresenceSinkName { get { return data.presenceSinkName; } }
	public string GamestatsSinkName { get { return data.gamestatsSinkName; } }
	
	public string InputTextClassName { get { return data.inputTextClassName; } }
	
	public PlatformPlayerSettings PlayerSettings { get { return data.playerSettings; } }

	public bool AllowMouseInput { get { return data.allowMouseInput; } }
	
	public PerPlatformData.DebugCodeData DebugCode { get { return data.debugCode; } }

	/// <summary>
	/// Walks the entries from the end backward, so if two entries share a menu id the later one
	/// wins. Returns null when uidata is unset or nothing matches.
	/// </summary>
	public PerPlatformData.UIData[] GetDataForUI(string ui) {
		if(data.uidata != null) {
			for(int i = data.uidata.Length-1; i >= 0; --i) {
				if(data.uidata[i].menuid == ui) {
					return data.uidata[i].data;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// An unset module list gives an empty array, so callers can loop without a null check.
	/// </summary>
	public ModuleDefinition[] GetModules() {
		if(data.modules == null) { return new ModuleDefinition[0]; }
		return data.modules;
	}

	private static void RunInitFunc(string func) {
		Utility.CallInitMethod(func, "Init");
	}
	
	/// <summary>
	/// Null definitions and definitions with no runtime data are skipped. Each function name is
	/// passed to Utility.CallInitMethod with "Init".
	/// </summary>
	private static void InitModule(ModuleDefinition def) {
		if (def != null) {
			ModuleRuntimeData runtimeData = def.GetRuntimeData();
			if (runtimeData != null) {
				var funcs = runtimeData.GetInitFuncs();
				for (int i = 0; i < funcs.Length; ++i) {
					RunInitFunc(funcs[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// The flag only guards this instance. If Current rebuilds the singleton, the new instance has
	/// not been initialized yet.
	/// </summary>
	public void Initialize() {
		if(isInited) { return; }
		isInited = true;
		
		var modules = data.modules;
		if(modules != null) {
			for(int i = 0; i < modules.Length; ++i) {
				InitModule(modules[i]);
			}
		}
		
		var initFuncs = data.initFuncs;
		if(initFuncs != null) {
			for(int i = 0; i < initFuncs.Length; ++i) {
				RunInitFunc(initFuncs[i]);
			}
		}
	}
	
	public EntityHUDData StandardHUDOverride {
		get {
			// Only a successful load is cached. If the named resource is missing, Resources.Load
			// returns null and the load is tried again on every access. The same holds for the two
			// properties below.
			if(loadedHudData == null && !string.IsNullOrEmpty(data.hudDataResource)) {
				loadedHudData = Resources.Load<EntityHUDData>(data.hudDataResource);
			}
			return loadedHudData;
		}
	}
	
	public InputMappingData DefaultInputOverride {
		get {
			if(loadedMappingData == null && !string.IsNullOrEmpty(data.inputDataResource)) {
				loadedMappingData = Resources.Load<InputMappingData>(data.inputDataResource);
			}
			return loadedMappingData;
		}
	}

	public InputOverlayData DefaultInputOverlayData {
		get {
			if(loadedInputOverlayData == null && !string.IsNullOrEmpty(data.inputOverlayDataResource)) {
				loadedInputOverlayData = Resources.Load<InputOverlayData>(data.inputOverlayDataResource);
			}
			return loadedInputOverlayData;
		}
	}
	
	private static PlatformInfo instance;
	/// <summary>
	/// True when no instance exists yet or its asset is gone, for example a destroyed asset.
	/// </summary>
	private static bool ReloadInstance() {
		if(instance == null || !instance.HasData) {
			return true;
		}
		return false;
	}

	public static PlatformInfo Current {
		get {
			if(ReloadInstance()) {
				var platformData = Resources.Load("PlatformData", typeof(PlatformData)) as PlatformData;
				
				if(platformData != null) {
					instance = new PlatformInfo(platformData.GetCurrentData(), PlatformData.GetCurrentPlatform());
				} else {
					Debug.Log("No PlatformData resource found, using default values");
					
					// A created instance carries only its field initializers: Text save mode,
					// mouse input allowed, fast scene load off, and every name and resource empty.
					var defaultData = ScriptableObject.CreateInstance<PerPlatformData>();
					instance = new PlatformInfo(defaultData, PlatformData.GetCurrentPlatform());
				}
			}
			return instance;
		}
	}
}
