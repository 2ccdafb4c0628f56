/*
 * Describes one minigame as an asset: its shared controller settings, a display name and the scene
 * that starts it; MinigameController keys save data by the asset's own name.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MinigameData : ScriptableObject
{

	public MinigameControllerData MainData {
	    get { return _mainData; }
	}

	public string GameName {
	    get { return _gameName; }
	}

	public string StartScene {
	    get { return _startScene; }
	}
        
	[SerializeField]
	private MinigameControllerData _mainData;
	
	[SerializeField]
	private string _gameName;
	
	[SerializeField]
	private string _startScene;
	
}
