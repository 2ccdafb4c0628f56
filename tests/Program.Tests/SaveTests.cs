/*
 * Checks that saved values survive a round trip through save files and through both file formats.
 * Fill writes values under several saver paths and AssertFilled reads them back, so a test runs
 * Fill, then SaveAll, then a new owner on the same folder, then LoadAll, then AssertFilled.
 * SampleData builds a nested tree full of awkward strings, and AssertSameData compares two trees
 * recursively. The tests also cover a corrupt file and saving and loading on a thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestScene;

[Collection("engine")]
public class SaveTests
{
	static void Fill(SaverOwner owner)
	{
		owner.GetSaver("/global/sound").SaveFloat("volume", 0.75f);
		owner.GetSaver("/global").SaveBool("fullscreen", true);
		// The quotes and semicolon in the value make the writer's escaping take part in the round
		// trip.
		owner.GetSaver("/local/player").SaveData("name", "Nia \"Moss\"; the 2nd");
		// The trailing slash is dropped when this is read back, so the test expects both spellings
		// to reach the same saver.
		owner.GetSaver("/local/levels/Dungeon1/").SaveInt("keys", 3);
		owner.GetSaver("/world/doors").SaveBool("gate", true);
	}

	static void AssertFilled(SaverOwner owner)
	{
		Assert.Equal(0.75f, owner.GetSaver("/global/sound").LoadFloat("volume"));
		Assert.True(owner.GetSaver("/global").LoadBool("fullscreen"));
		Assert.Equal("Nia \"Moss\"; the 2nd", owner.GetSaver("/local/player").LoadData("name"));
		Assert.Equal(3, owner.GetSaver("/local/levels/Dungeon1", true).LoadInt("keys"));
		// The world root lives in the local file.
		Assert.True(owner.GetSaver("/local/world/doors", true).LoadBool("gate"));
		// "player" was saved only under the local root, so the global root must not list it as a
		// child saver.
		Assert.False(owner.GetSaver("/global").HasLocalSaver("player"));
	}

	static RealDataSaver.Data SampleData()
	{
		var data = new RealDataSaver.Data("Slot one");
		data.values["plain"] = "42";
		data.values["empty"] = "";
		data.values["spaced"] = "  two  words ";
		data.values["quoted"] = "say \"hi\"; then {leave}";
		data.values["path"] = "C:\\games\\nia\\";
		data.values["lines"] = "line one\nline two\r\n\tend";
		var player = new RealDataSaver.Data("player");
		player.values["hp"] = "12.5";
		player.values["motto"] = "a \\\"b\\\" c";
		var bag = new RealDataSaver.Data("bag");
		bag.values["items"] = "stick,raft";
		player.frames["bag"] = bag;
		data.frames["player"] = player;
		data.frames["level 2"] = new RealDataSaver.Data("level 2");
		return data;
	}

	static void AssertSameData(RealDataSaver.Data expected, RealDataSaver.Data actual)
	{
		Assert.Equal(expected.name, actual.name);
		// Copying both sides into sorted dictionaries makes the comparison independent of
		// insertion order.
		Assert.Equal(new SortedDictionary<string, string>(expected.values), new SortedDictionary<string, string>(actual.values));
		// The frame names are compared first, so a missing frame fails here with a readable
		// difference rather than as a missing key in the loop below.
		Assert.Equal(new SortedSet<string>(expected.frames.Keys), new SortedSet<string>(actual.frames.Keys));
		foreach (var frame in expected.frames)
			AssertSameData(frame.Value, actual.frames[frame.Key]);
	}

	[Fact]
	public void SavedValuesLoadBackIntoAFreshOwnerFromTheSameFiles()
	{
		string dir = TestScene.Fresh();
		var owner = Saver(dir);
		Fill(owner);

		bool? saved = null;
		// saved is asserted right after this call, so with false as its first argument SaveAll
		// must report before it returns.
		owner.SaveAll(false, (ok, msg) => saved = ok);

		Assert.True(saved);
		// Values under both the local and global roots were filled, and the test expects one file
		// for each.
		Assert.True(File.Exists(Path.Combine(dir, "slot.id2")));
		Assert.True(File.Exists(Path.Combine(dir, "global.id2")));

		var fresh = Saver(dir);
		bool? loaded = null;
		fresh.LoadAll(true, (ok, msg) => loaded = ok);

		Assert.True(loaded);
		AssertFilled(fresh);
	}

	[Theory]
	[InlineData("text")]
	[InlineData("binary")]
	public void FileFormatsGiveBackNamesValuesAndNestedFrames(string format)
	{
		TestScene.Fresh();
		var data = SampleData();

		// Each writer's output goes into its matching reader, chosen by the theory's parameter.
		var read = format == "text"
			? DataFileReader.Read(DataFileWriter.Write(data))
			: DataFileBinaryReader.Read(DataFileBinaryWriter.Write(data));

		AssertSameData(data, read);

		data.name = null; // a nameless root is written with an empty name
		read = format == "text"
			? DataFileReader.Read(DataFileWriter.Write(data))
			: DataFileBinaryReader.Read(DataFileBinaryWriter.Write(data));
		Assert.Equal("", read.name);
	}

	[Fact]
	public void MissingOrUnreadableFileLoadsAsEmpty()
	{
		string dir = TestScene.Fresh();
		// The text is not a valid save, yet the load is expected to report success and leave every
		// root empty.
		File.WriteAllText(Path.Combine(dir, "global.id2"), "not a save file\n{ a: 1; }");
		var owner = Saver(dir);

		bool? loaded = null;
		owner.LoadAll(true, (ok, msg) => loaded = ok);

		Assert.True(loaded);
		foreach (string root in new[] { "/local", "/global" })
		{
			Assert.Empty(owner.GetSaver(root).GetAllDataKeys());
			Assert.Empty(owner.GetSaver(root).GetLocalSaverNames());
		}
	}

	[Fact]
	public void ThreadedSaveAndLoadReportOnTheMainThreadAfterFrames()
	{
		string dir = TestScene.Fresh();
		// This is the id of the test's own thread, compared later with the thread each callback
		// ran on.
		int mainThread = Thread.CurrentThread.ManagedThreadId;
		var owner = Saver(dir);
		Fill(owner);

		bool? saved = null;
		int savedOn = -1;
		owner.SaveAll(true, (ok, msg) => { saved = ok; savedOn = Thread.CurrentThread.ManagedThreadId; });

		// A threaded save has not reported by the time SaveAll returns, so StepUntil advances
		// engine frames until the callback has run.
		Assert.Null(saved);
		StepUntil(() => saved != null);
		Assert.True(saved);
		Assert.Equal(mainThread, savedOn);

		// A ready owner (its savers exist) reads on a thread as well.
		var fresh = Saver(dir);
		// Reading the global saver here creates the owner's savers before the load.
		Assert.Empty(fresh.GetSaver("/global").GetAllDataKeys());
		int reloads = 0;
		fresh.OnReloadData += () => reloads++;
		bool? loaded = null;
		int loadedOn = -1;
		fresh.LoadAll(false, (ok, msg) => { loaded = ok; loadedOn = Thread.CurrentThread.ManagedThreadId; });

		Assert.Null(loaded);
		StepUntil(() => loaded != null);
		Assert.True(loaded);
		Assert.Equal(mainThread, loadedOn);
		// Exactly one reload event is expected for one completed load.
		Assert.Equal(1, reloads);
		AssertFilled(fresh);
	}
}
