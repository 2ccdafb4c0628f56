/*
 * Tests save storage through a SaverOwner asset built in code: numbered save slots with their
 * thumbnails, a counter over saved variables, and saving on quit. MakeOwner gives the local
 * storage its saver name and default file, then appends any further field pairs after those four
 * entries. The global storage keeps its own file.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class SaveSlotTests
{
	static SaverOwner MakeOwner(string local, params object[] localFields)
	{
		var fields = new object[localFields.Length + 4];
		fields[0] = "_saverName"; fields[1] = "local"; fields[2] = "_defaultSaveFile"; fields[3] = local;
		Array.Copy(localFields, 0, fields, 4, localFields.Length);
		var localData = TestScene.Asset<DataSaverData>("Local", fields);
		var globalData = TestScene.Asset<DataSaverData>("Global", "_saverName", "global", "_defaultSaveFile", "global.id2");
		return TestScene.Asset<SaverOwner>("Saves", "_localStorage", localData, "_globalStorage", globalData);
	}

	/// <summary>A camera and the screenshot taker that makes the thumbnails, as the scene holds them.</summary>
	static void MakeScreenshotTaker()
	{
		var cam = new GameObject("Camera").AddComponent<Camera>();
		var go = new GameObject("Screenshots");
		go.SetActive(false);
		// The taker stays inactive while its camera and hide lists are set.
		var taker = go.AddComponent<ScreenshotTaker>();
		TestScene.Set(taker, "_screenCam", cam);
		TestScene.Set(taker, "_objectsToHide", new GameObject[0]);
		TestScene.Set(taker, "_namedHide", new string[0]);
		go.SetActive(true);
	}

	[Fact]
	public void SaveSlotsListLoadCopyAndDeleteWithTheirThumbnails()
	{
		TestScene.Fresh();
		Statics.Clear(typeof(DataFileIO), "current");
		MakeScreenshotTaker();
		var owner = MakeOwner("file_1.id", "_saveFilePattern", "file_%.id", "_enableThumbnail", true, "_thumbSizeX", 8, "_thumbSizeY", 6);
		DataIOBase io = DataFileIO.GetCurrentIO();

		// "first" is saved to the default file_1.id. Loading file_3.id, not yet written, moves the
		// slot there, so "third" is saved to it.
		owner.GetSaver("/local/player").SaveData("name", "first");
		owner.SaveLocal(true, false);
		owner.LoadLocalFromFile("file_3.id");
		owner.GetSaver("/local/player").SaveData("name", "third");
		owner.SaveLocal(true, false);
		// This file lies outside the file_%.id pattern and is left out of the slot list.
		File.WriteAllText(Path.Combine(io.GetSaverDirectory(), "notes.id"), "not a slot");

		// The next free path is one past the highest number, file_4, not the unused file_2.
		Assert.Equal("file_4.id", owner.GetUniqueLocalSavePath());
		var slots = owner.GetAvailableLocalSavers();
		// Sorting by path makes the check independent of the listing's order.
		slots.Sort((a, b) => string.CompareOrdinal(a.path, b.path));
		Assert.Equal(new[] { "file_1.id", "file_3.id" }, slots.ConvertAll(s => s.path).ToArray());
		Assert.All(slots, s => Assert.EndsWith(Path.ChangeExtension(s.path, ".png"), s.thumbPath));

		owner.LoadLocalFromFile(slots[0].path);
		Assert.Equal("first", owner.GetSaver("/local/player").LoadData("name"));

		// Copying file_3 to file_4 carries its data, so loading file_4 reads "third". Deleting
		// file_1 leaves two slots and moves the next free path to file_5.
		io.CopySaver("file_3.id", owner.GetUniqueLocalSavePath());
		io.DeleteFile("file_1.id");
		owner.LoadLocalFromFile("file_4.id");
		Assert.Equal("third", owner.GetSaver("/local/player").LoadData("name"));
		Assert.Equal("file_5.id", owner.GetUniqueLocalSavePath());
		slots = owner.GetAvailableLocalSavers();
		Assert.Equal(2, slots.Count);
		Assert.DoesNotContain(slots, s => s.path == "file_1.id");

		var textures = new GameObject("Thumbnails").AddComponent<GuiFileTextureContext>();
		// With file_4 loaded, its thumbnail is 8 by 6 as configured and matches file_4.png byte
		// for byte.
		Texture2D thumb = textures.GetFileTexture(owner.GetLocalThumbnailPath());
		Assert.Equal(8, thumb.width);
		Assert.Equal(6, thumb.height);
		Assert.Equal(File.ReadAllBytes(Path.Combine(io.GetSaverDirectory(), "file_4.png")), owner.GetLocalThumbnail());
		// A repeat request returns the same texture. After two releases, that same Texture2D
		// object serves file_3.png.
		Assert.Same(thumb, textures.GetFileTexture(owner.GetLocalThumbnailPath()));
		textures.ReleaseTexture(thumb);
		textures.ReleaseTexture(thumb);
		Assert.Same(thumb, textures.GetFileTexture("file_3.png"));
		using (var log = new LogCapture())
		{
			Assert.Null(textures.GetFileTexture("file_9.png"));
			Assert.True(log.Has("Error: Error loading file_9.png"));
		}
	}

	[Fact]
	public void TheCounterCountsAndPicksTheVariablesNotYetCollected()
	{
		string dir = TestScene.Fresh();
		var owner = MakeOwner(Path.Combine(dir, "slot.id2"));
		var go = new GameObject("Cards");
		go.SetActive(false);
		var counter = go.AddComponent<SaveVarCounter>();
		TestScene.Set(counter, "_saver", owner);
		TestScene.Set(counter, "_path", "/local/cards");
		TestScene.Set(counter, "_checkPath", "/local/levels");
		TestScene.Set(counter, "_data", new[] {
			new SaveVarCounter.PerStringData { varName = "Dungeon1", altNames = new string[0], vars = new[] { "d1_key", "d1_map" } },
			new SaveVarCounter.PerStringData { varName = "Dungeon2", altNames = new[] { "Dungeon2b" }, vars = new[] { "d2_key" } },
			new SaveVarCounter.PerStringData { varName = "Dungeon3", altNames = new string[0], vars = new[] { "d3_a" } } });
		TestScene.Set(counter, "_globalVars", new[] { "card_a", "card_b", "card_c" });
		TestScene.Set(counter, "_countName", "count");
		TestScene.Set(counter, "_targetName", "total");
		go.SetActive(true);

		Assert.Equal(0, counter.GetValue("count"));
		Assert.Null(counter.GetFreeItem("Dungeon1"));

		IDataSaver cards = owner.GetSaver("/local/cards");
		cards.SaveData("d1_key", "1");
		cards.SaveData("card_b", "1");
		// A value saved as empty is not counted, so only d1_key and card_b make the count 2.
		cards.SaveData("d2_key", "");

		Assert.Equal(2, counter.GetValue("count"));
		// The 5 fits a total of the seven listed names (four dungeon vars and three cards) less
		// the two counted, with the unset other adding nothing.
		Assert.Equal(5, ExpressionEvaluator.Compile("total - count + other").Evaluate(counter));
		Assert.Equal("d1_map", counter.GetFreeItem("Dungeon1"));
		// Asked by Dungeon2's alternate name, the counter offers d3_a once a saver exists under
		// the checked levels path for Dungeon3. It does not offer d2_key, which was saved empty.
		owner.GetSaver("/local/levels/Dungeon3");
		Assert.Equal("d3_a", counter.GetFreeItem("Dungeon2b"));

		cards.SaveData("d1_map", "1");
		cards.SaveData("d3_a", "1");
		// With Dungeon1's vars collected, its free item falls to an uncollected card. Once every
		// card is saved there is none, and the count stands at 6 with d2_key still empty.
		Assert.Contains(counter.GetFreeItem("Dungeon1"), new[] { "card_a", "card_c" });
		cards.SaveData("card_a", "1");
		cards.SaveData("card_c", "1");
		Assert.Null(counter.GetFreeItem("Dungeon1"));
		Assert.Equal(6, counter.GetValue("count"));
	}

	[Fact]
	public void QuittingSavesEverything()
	{
		string dir = TestScene.Fresh();
		var owner = MakeOwner(Path.Combine(dir, "slot.id2"));
		owner.GetSaver("/local/player").SaveData("room", "Cave");
		// SaveData alone writes nothing to disk. Engine.Quit writes the slot, which a fresh owner
		// then loads.
		Assert.False(File.Exists(Path.Combine(dir, "slot.id2")));

		Engine.Quit();

		var fresh = MakeOwner(Path.Combine(dir, "slot.id2"));
		fresh.LoadAll(true);
		Assert.Equal("Cave", fresh.GetSaver("/local/player").LoadData("room"));
	}
}
