/*
 * Exercises the sound player and the music system through the running engine, checking results
 * only through what is audible: the AudioSources that Fx.Playing finds, their volume and time, and
 * the state the players report. Each test starts with TestScene.Fresh and advances time only with
 * Engine.Step or Engine.Run, so elapsed seconds in the assertions follow from those calls.
 * SoundTests covers source reuse, transform following, queueing and the saved volume; MusicTests
 * covers layer priority, crossfades, music areas and room events. Both classes share the "engine"
 * collection, so xUnit does not run them in parallel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SoundTests
{
	/// <summary>A sound player with room for the given number of sources, placed before anything asks for one.</summary>
	static SoundPlayer Player(int sources)
	{
		// The object stays inactive while its private fields are set; Unity defers Awake for a
		// component added to an inactive GameObject, so the player sets itself up with these
		// counts once it is activated.
		GameObject go = new GameObject("SoundPlayer");
		go.SetActive(false);
		SoundPlayer player = go.AddComponent<SoundPlayer>();
		TestScene.Set(player, "_sourceCount", sources);
		// One transform-sound slot, so the second test can fill it with a single sound and see it
		// free again.
		TestScene.Set(player, "_transformSoundCount", 1);
		go.SetActive(true);
		return player;
	}

	[Fact]
	public void APlayedClipTakesASourceReportsItsTimeAndEnds()
	{
		TestScene.Fresh();
		ISound sound = SoundPlayer.Instance.CreateSound(Fx.Sound("chime", 1f));
		Assert.True(sound.IsPlaying);
		Assert.Equal(1f, sound.ClipLength);
		// After 0.5 s of a 1 s clip the time is checked with a ±0.05 tolerance; the next 0.6 s
		// takes it to 1.1 s, past its end.
		Engine.Run(0.5f);
		Assert.InRange(sound.CurrentTime, 0.45f, 0.55f);
		Assert.Single(Fx.Playing("chime"));
		Engine.Run(0.6f);
		Assert.False(sound.IsPlaying);

		// A paused sound keeps its place and goes on from there.
		sound.Play();
		Engine.Run(0.25f);
		sound.Pause();
		float at = sound.CurrentTime;
		Engine.Run(0.5f);
		Assert.False(sound.IsPlaying);
		Assert.Equal(at, sound.CurrentTime);
		sound.Stop();
		Assert.Equal(0f, sound.CurrentTime);
	}

	[Fact]
	public void ATransformSoundFollowsItsTransformAndFreesItsFollowerWhenTheTransformGoes()
	{
		TestScene.Fresh();
		SoundPlayer player = Player(4);
		Transform board = new GameObject("Board").transform;
		ISound hum = player.CreateTransformSound(Fx.Sound("hum", 2f, loop: true), board, true, null);
		// The single slot is taken by hum, so none is free.
		Assert.Null(player.GetFreeTransformSound());
		board.position = new Vector3(2, 0, 1);
		Engine.Step();
		AudioSource source = Assert.Single(Fx.Playing("hum"));
		Assert.Equal(board.position, source.transform.position);

		// Object.Destroy takes effect at the end of the frame, so the test steps twice before
		// checking that the slot came back.
		Object.Destroy(board.gameObject);
		Engine.Step();
		Engine.Step();
		Assert.NotNull(player.GetFreeTransformSound());
		// The sound outlives its transform and stays at the last position it was moved to.
		Assert.True(hum.IsPlaying);
		Assert.Equal(new Vector3(2, 0, 1), source.transform.position);

		// With no follower left, a new transform sound does not play where it started.
		player.CreateTransformSound(Fx.Sound("one", 2f), new GameObject("A").transform, true, null);
		ISound orphan = player.CreateTransformSound(Fx.Sound("two", 2f), new GameObject("B").transform, true, null);
		Assert.False(orphan.IsPlaying);
		Assert.Empty(Fx.Playing("two"));
	}

	[Fact]
	public void SourcesGoFirstToFinishedSoundsThenTheOldestIsTakenAndQueuedSoundsWait()
	{
		TestScene.Fresh();
		SoundPlayer player = Player(2);
		ISound shortOne = player.CreateSound(Fx.Sound("short", 0.2f));
		ISound longOne = player.CreateSound(Fx.Sound("long", 2f));
		// At 0.3 s the 0.2 s clip is done while the 2 s clip still plays.
		Engine.Run(0.3f);
		Assert.False(shortOne.IsPlaying);

		// The finished sound gives up its source; the long one keeps playing.
		ISound third = player.CreateSound(Fx.Sound("third", 2f));
		Assert.True(third.IsPlaying && longOne.IsPlaying);
		// Both are busy now: the one that took its source first loses it.
		ISound fourth = player.CreateSound(Fx.Sound("fourth", 2f));
		Assert.True(fourth.IsPlaying && third.IsPlaying);
		Assert.False(longOne.IsPlaying);
		// Two sources exist, matching the count given to Player, though four sounds were created.
		Assert.Equal(2, player.GetComponentsInChildren<AudioSource>().Length);

		// A queued sound starts when the one before it ends.
		third.Stop();
		ISound next = player.CreateSound(Fx.Sound("next", 1f), false);
		next.PlayQueued(fourth);
		Engine.Run(1.6f);
		Assert.Equal(0f, next.CurrentTime);
		Engine.Run(0.5f);
		Assert.False(fourth.IsPlaying);
		Assert.True(next.IsPlaying);
		Assert.InRange(next.CurrentTime, 0.05f, 0.3f);
	}

	[Fact]
	public void ASavedSoundVolumeSetsTheMixersSoundChannelAtStartAndSoundsPlayAtIt()
	{
		TestScene.Fresh();
		// The volume is written and saved to file here, then read back by a fresh start below.
		SaverOwner saves = Resources.Load<SaverOwner>("Saves/Main");
		saves.GlobalStorage.GetLocalSaver("sound").SaveFloat("soundVol", 0.25f);
		saves.SaveAll(false);
		// The start reads the saves back from their file, once per process.
		Resources.ClearCache();
		// Clears the static flag so the start menu loads the saves again in this process.
		Statics.Clear(typeof(StartMenu), "isInited");
		Engine.SceneLoader = Scenes.Load;
		Application.LoadLevel(Scenes.Title);
		Engine.Step();
		Engine.Step();

		SoundPlayerData data = Resources.Load<SoundPlayerData>("SoundPlayerData");
		Assert.Equal(0.25f, data.MakeState().GetChannelVolume("sound"), 3);

		ISound sound = SoundPlayer.Instance.CreateSound(Fx.Sound("tick", 1f));
		sound.Volume = 0.5f;
		// The source volume is the product of the two: 0.25 channel × 0.5 sound = 0.125.
		Assert.Equal(0.125f, Assert.Single(Fx.Playing("tick")).volume);
		// A saver without the value keeps the volume.
		SoundPlayer.Instance.Load(new RealDataSaver("empty"));
		Assert.Equal(0.25f, SoundPlayer.Instance.SoundVolume);
		// A muted channel reads back as muted.
		SoundPlayer.Instance.SoundVolume = 0f;
		Assert.Equal(0f, data.MakeState().GetChannelVolume("sound"), 3);
	}
}

[Collection("engine")]
public class MusicTests
{
	static MusicSong Song(string name)
	{
		MusicSong.SongPart part = new MusicSong.SongPart();
		// 44100 × 30 samples at 44100 Hz gives a 30 s stereo clip, longer than any test runs, so
		// no song ends on its own.
		TestScene.Set(part, "_clip", AudioClip.Create(name, 44100 * 30, 2, 44100, false));
		return TestScene.Asset<MusicSong>(name, "_songClip", part, "_friendSongs", new MusicSong[0]);
	}

	static float VolumeOf(string clip)
	{
		// SingleOrDefault gives null when the clip is not playing and throws if it plays on more
		// than one source; silence counts as volume 0.
		AudioSource s = Fx.Playing(clip).SingleOrDefault();
		return s != null ? s.volume : 0f;
	}

	[Fact]
	public void AHigherLayerFadesOverALowerOneAndStoppingItResumesTheLower()
	{
		TestScene.Fresh();
		MusicLayer area = TestScene.Asset<MusicLayer>("Area", "_prio", 0);
		MusicLayer boss = TestScene.Asset<MusicLayer>("Boss", "_prio", 5);
		MusicSong field = Song("field"), fight = Song("fight");
		MusicSelector.Instance.PlaySong(area, field);
		Engine.Step();
		// After one step the base song plays at 0.8, the same level the fading-in song reaches
		// below.
		Assert.Equal(0.8f, VolumeOf("field"), 3);

		// Halfway through the 1 s fade both songs sit between 0.3 and 0.5; at 1.1 s the lower song
		// is gone.
		MusicSelector.Instance.PlaySong(boss, fight, 1f);
		Engine.Run(0.5f);
		Assert.InRange(VolumeOf("field"), 0.3f, 0.5f);
		Assert.InRange(VolumeOf("fight"), 0.3f, 0.5f);
		Engine.Run(0.6f);
		Assert.Empty(Fx.Playing("field"));
		Assert.Equal(0.8f, VolumeOf("fight"), 3);
		Assert.Same(fight, MusicPlayer.Instance.CurrentSong);

		// The lower layer's new song waits under the higher one.
		MusicSong town = Song("town");
		// The lower layer records its new song but stays silent while boss is on top.
		MusicSelector.Instance.PlaySong(area, town);
		Engine.Step();
		Assert.Empty(Fx.Playing("town"));
		Assert.Same(town, MusicSelector.Instance.CurrentSong(area));

		// Stopping boss with a 1 s fade brings back area's newer song, town, rather than field.
		MusicSelector.Instance.StopLayer(boss, 1f);
		Engine.Run(1.1f);
		Assert.Empty(Fx.Playing("fight"));
		Assert.Equal(0.8f, VolumeOf("town"), 3);
		Assert.Null(MusicSelector.Instance.CurrentSong(boss));
	}

	[Fact]
	public void AMusicAreaOverridesTheBaseMusicForTheEntityInsideAndItsSwitchStopsItOutOfPlay()
	{
		TestScene.Fresh();
		EntityScene.Room();
		MusicLayer layer = TestScene.Asset<MusicLayer>("Level");
		MusicSong town = Song("town"), cave = Song("cave");
		GameObject baseObj = new GameObject("BaseMusic");
		baseObj.SetActive(false);
		TestScene.Set(baseObj.AddComponent<ChangeMusicBase>(), "_song", town);
		baseObj.SetActive(true);
		// The trigger box sits at x = 5, so moving the hero to (5, 0, 0) puts it inside and moving
		// it back to the origin takes it out.
		BC_ColliderAABB box = BCScene.Box("CaveArea", new Vector3(5, 1, 0), new Vector3(1, 2, 1), BCScene.TriggerLayer, trigger: true);
		ChangeMusicArea area = box.gameObject.AddComponent<ChangeMusicArea>();
		TestScene.Set(area, "_song", cave);
		TestScene.Set(area, "_priority", 1);
		// RoomSwitchable lets Deactivate and Activate below switch the music part off and on.
		Entity hero = EntityScene.Make("Hero", Vector3.zero, 0, go =>
		{
			go.AddComponent<RoomSwitchable>();
			EntityScene.Add<ChangeMusicObject>(go, "_baseLayer", layer);
		});

		Engine.Run(0.1f);
		Assert.Same(town, MusicSelector.Instance.CurrentSong(layer));
		hero.transform.position = new Vector3(5, 0, 0);
		Engine.Run(0.1f);
		Assert.Same(cave, MusicSelector.Instance.CurrentSong(layer));
		hero.transform.position = Vector3.zero;
		Engine.Run(0.1f);
		Assert.Same(town, MusicSelector.Instance.CurrentSong(layer));

		// Out of play, the entity's music part is switched off, and back on when it returns.
		ChangeMusicObject part = hero.GetComponent<ChangeMusicObject>();
		hero.Deactivate();
		Assert.False(part.enabled);
		hero.Activate();
		Assert.True(part.enabled);

		// Without base music, the area's song that already played is not put back once the hero has left.
		baseObj.SetActive(false);
		MusicSelector.Instance.PlaySong(layer, cave);
		hero.transform.position = new Vector3(5, 0, 0);
		Engine.Run(0.1f);
		hero.transform.position = Vector3.zero;
		Engine.Run(0.1f);
		MusicSelector.Instance.PlaySong(layer, town);
		Engine.Run(0.1f);
		Assert.Same(town, MusicSelector.Instance.CurrentSong(layer));
	}

	[Fact]
	public void RoomEventsStartASongOnTheirLayerAndStopTheLayer()
	{
		TestScene.Fresh();
		MusicLayer boss = TestScene.Asset<MusicLayer>("Boss", "_prio", 5);
		MusicSong fight = Song("fight");
		LevelRoom room = RoomScene.Room(RoomScene.Level(), "Arena", Vector3.zero);
		GameObject go = RoomScene.Obj(room, "Fight", Vector3.zero);
		// Both triggers have no targets; they only drive the observers added next.
		DummyTrigger start = EntityScene.Add<DummyTrigger>(go, "_targets", new RoomAction[0]);
		DummyTrigger end = EntityScene.Add<DummyTrigger>(go, "_targets", new RoomAction[0]);
		EntityScene.Add<ChangeMusicEventObserver>(go, "_trigger", start, "_layer", boss, "_song", fight);
		// This observer stops the boss layer instead of playing a song.
		EntityScene.Add<ChangeMusicEventObserver>(go, "_trigger", end, "_layer", boss, "_stopLayer", true);
		go.SetActive(true);
		room.Activate();

		start.Fire();
		Engine.Step();
		Assert.Same(fight, MusicSelector.Instance.CurrentSong(boss));
		Assert.Single(Fx.Playing("fight"));
		end.Fire();
		Engine.Step();
		Assert.Null(MusicSelector.Instance.CurrentSong(boss));
		Assert.Empty(Fx.Playing("fight"));
	}

	[Fact]
	public void LayersOrderByPriorityWhateverOrderTheyStartIn()
	{
		TestScene.Fresh();
		MusicLayer low = TestScene.Asset<MusicLayer>("Low", "_prio", 1);
		MusicLayer high = TestScene.Asset<MusicLayer>("High", "_prio", 2);
		MusicLayer same = TestScene.Asset<MusicLayer>("Same", "_prio", 2);
		// high starts first and low second, yet priority 2 beats priority 1.
		MusicSelector.Instance.PlaySong(high, Song("high"));
		MusicSelector.Instance.PlaySong(low, Song("low"));
		Engine.Step();
		Assert.Single(Fx.Playing("high"));
		Assert.Empty(Fx.Playing("low"));

		// Of equal priorities the later layer plays; stopping a layer that is not on top changes nothing.
		MusicSelector.Instance.PlaySong(same, Song("same"));
		// same is on top at this point, so stopping high leaves same playing.
		MusicSelector.Instance.StopLayer(high);
		Engine.Step();
		Assert.Single(Fx.Playing("same"));
		// With high and same both stopped, low is the only layer left and plays.
		MusicSelector.Instance.StopLayer(same);
		Engine.Step();
		Assert.Single(Fx.Playing("low"));
		// The music volume is applied to the playing source, so low reads 0.5 afterwards.
		MusicPlayer.Instance.MusicVolume = 0.5f;
		Assert.Equal(0.5f, VolumeOf("low"), 3);
	}
}
