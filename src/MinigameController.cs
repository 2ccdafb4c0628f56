/*
 * Runs a minigame as a detour from the current scene and returns the player afterwards. StartGame
 * creates one persistent instance on demand. It records the scene and position to return to and
 * saves through the caller's SaverOwner. It then optionally fades out and loads the loader scene,
 * which calls back to load the game's start scene. GetCurrentSaver marks the data changed, so
 * EndCurrentGame saves again before loading the return scene.
 */
using UnityEngine;

public class MinigameController : MonoBehaviour {
	
	private string returnScene = null;
	private Vector3 returnPos;
	private MinigameData currentGame;
	private MinigameControllerData currentData;
	private SaverOwner mainSaver;
	private bool saverChanged;
	
	private static MinigameController instance = null;
	
	
	private void DoStartGame (MinigameData game) {
		
		Application.LoadLevel(game.StartScene);
	}
	
	private void DoStart (MinigameData game) {
		
		// The loader scene runs first, and MinigameLoader invokes this callback once its animation
		// stops, which then loads the game's start scene.
		MinigameLoader.RegisterOnDone(() => { DoStartGame(game); });
		Application.LoadLevel("minigame_loader");
	}
	
	private void StartMinigame (MinigameData data, Vector3 returnPos,
			SaverOwner saver) {
		
		returnScene = Application.loadedLevelName;
		this.returnPos = returnPos;
		currentGame = data;
		currentData = data.MainData;
		saver.SaveLocal(false, false);
		mainSaver = saver;
		saverChanged = false;
		
		if (currentData.FadeOutEffect != null) {
			Vector3 vTrans = CoordinateTransformer.ToViewport("Main Camera", returnPos);
			OverlayFader.StartFade(currentData.FadeOutEffect, true,
				() => DoStart(data), vTrans);
		} else {
			DoStart(data);
		}
	}
	
	private void EndMinigame () {
		
		if (saverChanged) {
			saverChanged = false;
			mainSaver.SaveLocal(false, false);
		}
		
		SceneDoor.StartLoad(returnScene, string.Empty, currentData.FadeEffect, null,
			returnPos);
	}
	
	private IDataSaver GetLocalSaver () {
	
		// Set before the saver is returned, so any call counts as a change and makes EndMinigame
		// save again, even if nothing gets written.
		saverChanged = true;
		return mainSaver.GetSaver("/local/games/" + currentGame.name, false);
	}
	
	
	public static void StartGame (MinigameData data, Vector3 returnPos, SaverOwner saver) {
		
		if (instance == null) {
			GameObject ob = new GameObject("MinigameController");
			instance = ob.AddComponent<MinigameController>();
			DontDestroyOnLoad(instance);	
		}
		
		instance.StartMinigame(data, returnPos, saver);
	}
	
	public static void EndCurrentGame () {
		
		if (instance != null) {
			instance.EndMinigame();
			
			// Destroys only the component, not its GameObject, so instance compares equal to null
			// afterwards and the next StartGame builds a new one.
			DestroyImmediate(instance);
		}
	}
	
	public static IDataSaver GetCurrentSaver () {
		
		if (instance != null) {
			return instance.GetLocalSaver();
		}
		
		return null;
	}
}
