using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Config;
using UnityEngine;

/// <summary>
/// One language's strings, read from a config text: "key: text;" entries, or a block
/// "key: { text: ...; font: ...; scale: ...; }" for a string with its own font and scale. Nested
/// blocks without text give keys joined with '.'. "{name}" in a text is replaced by the value of
/// that variable, from the call's variables first, then the global values. An unknown key gives
/// the key itself.
/// </summary>
public class StringHolder
{
	/// <summary>
	/// A looked-up string: its text, its font (null keeps the base font) and its scale.
	/// </summary>
	public class OutString
	{
		public string text;
		public Font font;
		public Vector2 scale = Vector2.one;

		public OutString(string text)
		{
			this.text = text;
		}
	}

	private class Entry
	{
		public string text;
		public string font;
		public Vector2 scale = Vector2.one;
	}

	private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
	private Dictionary<string, string> globalValues;

	public StringHolder(byte[] data)
	{
		using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
			Read(ConfigNode.Parse(reader), "");
	}

	public StringHolder(string path)
	{
		if (!File.Exists(path))
		{
			Debug.LogWarning("strings file missing: " + path);
			return;
		}
		using (var reader = new StreamReader(path, Encoding.UTF8))
			Read(ConfigNode.Parse(reader), "");
	}

	private void Read(ConfigTreeNode tree, string prefix)
	{
		foreach (var pair in tree.GetAllNodes())
		{
			string key = prefix + pair.Key.Trim();
			var text = pair.Value as ConfigTextNode;
			var block = pair.Value as ConfigTreeNode;
			if (text != null)
				entries[key] = new Entry { text = text.Value };
			else if (block != null && block.GetNode("text") is ConfigTextNode)
				entries[key] = ReadEntry(block);
			else if (block != null)
				Read(block, key + ".");
		}
	}

	private static Entry ReadEntry(ConfigTreeNode block)
	{
		var entry = new Entry { text = block.GetNode<ConfigTextNode>("text").Value };
		var font = block.GetNode("font") as ConfigTextNode;
		if (font != null)
			entry.font = font.Value.Trim();
		var scale = block.GetNode("scale") as ConfigTextNode;
		if (scale != null)
		{
			string[] parts = scale.Value.Trim().Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			float x = float.Parse(parts[0], CultureInfo.InvariantCulture);
			entry.scale = new Vector2(x, parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : x);
		}
		return entry;
	}

	public void SetGlobalValues(Dictionary<string, string> values)
	{
		globalValues = values;
	}

	public string GetString(string key)
	{
		return GetString(key, null);
	}

	public string GetString(string key, Dictionary<string, string> vars)
	{
		Entry entry;
		return FillVars(entries.TryGetValue(key, out entry) ? entry.text : key, vars);
	}

	public OutString GetFullString(string key, Dictionary<string, string> vars = null)
	{
		Entry entry;
		if (!entries.TryGetValue(key, out entry))
			return new OutString(FillVars(key, vars));
		var ret = new OutString(FillVars(entry.text, vars));
		ret.scale = entry.scale;
		if (entry.font != null)
			ret.font = FontMaterialMap.LookupFont(entry.font);
		return ret;
	}

	private string FillVars(string text, Dictionary<string, string> vars)
	{
		if (text.IndexOf('{') < 0)
			return text;
		var sb = new StringBuilder();
		int i = 0;
		while (i < text.Length)
		{
			int open = text.IndexOf('{', i);
			int close = open < 0 ? -1 : text.IndexOf('}', open);
			if (close < 0)
			{
				sb.Append(text, i, text.Length - i);
				break;
			}
			sb.Append(text, i, open - i);
			string name = text.Substring(open + 1, close - open - 1);
			string value;
			if ((vars != null && vars.TryGetValue(name, out value)) || (globalValues != null && globalValues.TryGetValue(name, out value)))
				sb.Append(value);
			else
				sb.Append(text, open, close - open + 1);
			i = close + 1;
		}
		return sb.ToString();
	}
}
