using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game keeps its platform services in static fields that live as long as the program; a test
/// that starts them afresh clears those fields first.
/// </summary>
public static class Statics
{
	public static void Clear(Type type, params string[] fields)
	{
		foreach (string name in fields)
		{
			FieldInfo f = type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		}
	}
}

/// <summary>
/// A platform asset of the test's own: a Resources folder holding PlatformData, Platforms/Current with
/// the given fields (JSON) and any other asset files given, used until disposed.
/// </summary>
public sealed class TestPlatform : IDisposable
{
	readonly string root = Resources.Root;
	readonly string dir = Directory.CreateTempSubdirectory("resources").FullName;

	public TestPlatform(string currentFields, params (string path, string json)[] assets)
	{
		var files = new List<(string, string)>(assets);
		files.Add(("PlatformData.json", "{\"type\": \"PlatformData\", \"fields\": {\"_data\": [], \"_default\": {\"asset\": \"Platforms/Current\"}}}"));
		files.Add(("Platforms/Current.json", "{\"type\": \"PerPlatformData\", \"fields\": " + currentFields + "}"));
		foreach ((string path, string json) in files)
		{
			string file = Path.Combine(dir, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, json);
		}
		Use(dir);
	}

	static void Use(string dir)
	{
		Resources.Root = dir;
		Resources.ClearCache();
		Statics.Clear(typeof(PlatformInfo), "instance");
	}

	public void Dispose()
	{
		Use(root);
		Directory.Delete(dir, true);
	}
}
