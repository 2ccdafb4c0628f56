/*
 * Holds the fade effects a minigame uses: FadeOutEffect when leaving the calling scene and
 * FadeEffect when returning to it.
 */
using UnityEngine;

[PersistentScriptableObject]
public class MinigameControllerData : ScriptableObject {

	public FadeEffectData FadeEffect {
		get { return _fadeEffect; }
	}

	public FadeEffectData FadeOutEffect {
		get { return _fadeOutEffect; }
	}
	
	
	[SerializeField]
	private FadeEffectData _fadeEffect;
	
	[SerializeField]
	private FadeEffectData _fadeOutEffect;
}
