using UnityEngine;

/// <summary>
/// Plays the game's sound effects. One instance lives on the system root, kept across scene loads,
/// as MusicPlayer does for music.
/// </summary>
public class SoundPlayer : MonoBehaviour
{
	private static SoundPlayer instance = null;
	public static SoundPlayer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = SystemRoot.FindOrMakeSystemObject<SoundPlayer>("SoundPlayer");
				GameObject.DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	private float soundVolume = 1f;

	public float SoundVolume
	{
		get { return soundVolume; }
		set { soundVolume = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Takes the effect volume saved under "soundVol" in the sound settings, the way the music
	/// volume is kept under "musicVol".
	/// </summary>
	public void Load(IDataSaver saver)
	{
		if (saver.HasData("soundVol"))
			SoundVolume = saver.LoadFloat("soundVol");
	}
}
