using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Engine state is static, so every test class touching it joins this collection.</summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>Fresh engine state and temporary folders for the tests, and serialized fields set by name.</summary>
public static class TestScene
{
	static readonly string root = Path.Combine(Path.GetTempPath(), "program-tests-" + Environment.ProcessId);
	static int folders;

	static TestScene()
	{
		// Folders stay until the run ends: DataFileIO keeps the save folder it was first made with.
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(root, true); } catch (IOException) { } };
	}

	/// <summary>Resets the engine, forgets loaded assets (they keep state, such as loaded saves) and points
	/// persistentDataPath at a new empty folder, which it returns.</summary>
	public static string Fresh()
	{
		Engine.Reset();
		Resources.ClearCache();
		string dir = Path.Combine(root, (++folders).ToString());
		Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		return dir;
	}

	/// <summary>Sets a serialized field by name, as a scene file does.</summary>
	public static void Set(object target, string field, object value)
	{
		Serialized.Set(target, field, value);
	}

	/// <summary>Holds a key for the given frames, then releases it and runs one more frame.</summary>
	public static void Press(KeyCode key, int frames = 1)
	{
		Input.SetKey(key, true);
		for (int i = 0; i < frames; i++) Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>Runs the given number of frames.</summary>
	public static void Steps(int n)
	{
		for (int i = 0; i < n; i++) Engine.Step();
	}

	/// <summary>Runs frames until done answers true, for at most five seconds, giving worker threads time between frames.</summary>
	public static void StepUntil(Func<bool> done)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < 5000)
		{
			Engine.Step();
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>A saver asset whose local and global files lie in dir. The files are named by absolute
	/// paths: DataFileIO keeps the folder it was first created with for the whole run, and rooted paths
	/// pass through it unchanged.</summary>
	public static SaverOwner Saver(string dir)
	{
		var local = Asset<DataSaverData>("LocalSaves", "_saverName", "local", "_defaultSaveFile", Path.Combine(dir, "slot.id2"));
		var global = Asset<DataSaverData>("GlobalSaves", "_saverName", "global", "_defaultSaveFile", Path.Combine(dir, "global.id2"));
		return Asset<SaverOwner>("Saves", "_localStorage", local, "_globalStorage", global);
	}

	/// <summary>A ScriptableObject asset with the given name and serialized fields (name, value pairs).</summary>
	public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		for (int i = 0; i + 1 < fields.Length; i += 2) Set(asset, (string)fields[i], fields[i + 1]);
		return asset;
	}
}
