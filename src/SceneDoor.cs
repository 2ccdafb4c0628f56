using UnityEngine;

/// <summary>
/// A way into another scene. StartLoad saves, covers the screen with the fade and then loads the
/// scene through the engine.
/// </summary>
public class SceneDoor : MonoBehaviour
{
	public static void StartLoad(string scene, string doorName, FadeEffectData fade, SaverOwner saver, Vector3 pos)
	{
		if (saver != null)
		{
			saver.SaveLocal(false, false);
		}

		if (fade != null)
		{
			OverlayFader.StartFade(fade, true, () => Application.LoadLevel(scene), null);
		}
		else
		{
			Application.LoadLevel(scene);
		}
	}
}
