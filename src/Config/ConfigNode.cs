/*
 * Parses a brace-and-bracket text format into a tree of nodes and writes such a tree back out.
 * Parse reads the top level as a map with no surrounding braces. ReadTree and ReadList call each
 * other for nested '{...}' maps and '[...]' lists, and any other value becomes a text node. All
 * readers share one StreamReader: they peek a character and consume it only when it belongs to the
 * current token. Print passes the nesting level to each subclass's DoPrint, which uses it for
 * indentation and for whether braces are written.
 */
using System.IO;
using System.Collections.Generic;

namespace Config
{
	public abstract class ConfigNode
	{
		protected abstract void DoPrint(StreamWriter stream, int level);

		private static void ConsumeComment(StreamReader stream)
		{
			while (!stream.EndOfStream)
			{
				char ch = (char)stream.Read();

				if (ch == '\n' || ch == '\r')
					break;
			}
		}

		/// <summary>
		/// Skips whitespace before the next token. A '/' right after a consumed whitespace
		/// character makes the rest of that line be skipped as a comment. A '/' at the very start,
		/// with no whitespace before it, is left in place.
		/// </summary>
		protected static void ReadToNextToken(StreamReader stream)
		{
			int chV = stream.Peek();

			while (chV != -1 && !stream.EndOfStream)
			{
				char ch = (char)chV;

				if (char.IsWhiteSpace(ch))
				{
					stream.Read();
					chV = stream.Peek();
					ch = (char)chV;

					if (ch == '/' && stream.Peek() == '/')
					{
						ConsumeComment(stream);
						chV = stream.Peek();
					}
				}
				else
					break;
			}
		}
		protected static string ReadUntilToken(StreamReader stream, char token)
		{
			string s = string.Empty;

			while (!stream.EndOfStream)
			{
				char ch = (char)stream.Read();

				if (ch != token)
					s += ch;
				else
					break;
			}

			return s;
		}
		/// <summary>
		/// Stops before the first character in seps that is outside quotes, and leaves it
		/// unconsumed. Quoted runs are added without their quotes, and unquoted spaces stay in the
		/// value. For '  "a;b" c;' with seps ';' the result is 'a;b c'.
		/// </summary>
		protected static string ReadValue(StreamReader stream, string seps)
		{
			ReadToNextToken(stream);
			string s = string.Empty;

			while (!stream.EndOfStream)
			{
				char ch = (char)stream.Peek();

				if (ch == '"')
				{
					stream.Read();
					s += ReadUntilToken(stream, '"');
				}
				else
				{
					if (seps.IndexOf(ch) != -1)
						break;

					stream.Read();
					s += ch;
				}
			}

			return s;
		}
		protected static ConfigTextNode ReadTextNode(StreamReader stream, string seps)
		{
			return new ConfigTextNode(ReadValue(stream, seps));
		}

		/// <summary>
		/// Runs after '[' has been consumed and reads items until ']' or end of stream. One ','
		/// after each item is consumed, so a trailing comma before ']' is accepted. Nested readers
		/// skip whitespace after their closing character, so the ',' check sees the comma directly.
		/// </summary>
		protected static ConfigListNode ReadList(StreamReader stream)
		{
			List<ConfigNode> lst = new List<ConfigNode>();

			while (!stream.EndOfStream)
			{
				ReadToNextToken(stream);

				if (stream.EndOfStream)
					break;

				char ch = (char)stream.Peek();

				if (ch == ']')
				{
					stream.Read();
					ReadToNextToken(stream);
					break;
				}
				else if (ch == '{')
				{
					stream.Read();
					lst.Add(ReadTree(stream));

					if (stream.Peek() == ',')
						stream.Read();
				}
				else if (ch == '[')
				{
					stream.Read();
					lst.Add(ReadList(stream));

					if (stream.Peek() == ',')
						stream.Read();
				}
				else
				{
					lst.Add(ReadTextNode(stream, ",]"));

					if (stream.Peek() == ',')
						stream.Read();
				}
			}

			return new ConfigListNode(lst);
		}
		/// <summary>
		/// Reads 'key: value;' entries until '}' or end of stream, and consumes the '}' and any
		/// whitespace after it. A repeated key keeps its last value. For 'name: "My Mod";' the key
		/// is 'name' and the value is 'My Mod'. For 'name : x;' the key keeps a trailing space, as
		/// 'name '.
		/// </summary>
		protected static ConfigTreeNode ReadTree(StreamReader stream)
		{
			Dictionary<string, ConfigNode> childNodes = new Dictionary<string, ConfigNode>();

			while (!stream.EndOfStream)
			{
				ReadToNextToken(stream);

				if (stream.EndOfStream)
					break;

				char ch = (char)stream.Peek();

				if (ch == '}')
				{
					stream.Read();
					ReadToNextToken(stream);
					break;
				}

				string key = ReadValue(stream, ":");
				stream.Read();
				ReadToNextToken(stream);
				ch = (char)stream.Peek();

				if (ch == '{')
				{
					stream.Read();
					childNodes[key] = ReadTree(stream);

					if (stream.Peek() == ';')
						stream.Read();
				}
				else if (ch == '[')
				{
					stream.Read();
					childNodes[key] = ReadList(stream);

					if (stream.Peek() == ';')
						stream.Read();
				}
				else
				{
					childNodes[key] = ReadTextNode(stream, ";");

					if (stream.Peek() == ';')
						stream.Read();
				}
			}

			return new ConfigTreeNode(childNodes);
		}

		protected static void WriteIndent(StreamWriter stream, int level)
		{
			stream.Write(new string(' ', level * 2));
		}
		protected static void WriteIndent(StreamWriter stream, int level, string value)
		{
			WriteIndent(stream, level);
			stream.Write(value);
		}

		public void Print(StreamWriter stream, int level)
		{
			DoPrint(stream, level);
		}

		/// <summary>
		/// The input is read as a map body with no opening '{'.
		/// </summary>
		public static ConfigTreeNode Parse(StreamReader stream)
		{
			return ReadTree(stream);
		}
	}

	public class ConfigTextNode : ConfigNode
	{
		private string value;

		public ConfigTextNode(string value)
		{
			this.value = value;
		}

		public string Value
		{
			get
			{
				return value;
			}
		}

		protected override void DoPrint(StreamWriter stream, int level)
		{
			stream.Write(value);
		}
	}
	public class ConfigListNode : ConfigNode
	{
		private List<ConfigNode> nodes = new List<ConfigNode>();

		public ConfigListNode(List<ConfigNode> nodes)
		{
			this.nodes = nodes;
		}

		public int Length
		{
			get
			{
				return nodes.Count;
			}
		}
		public ConfigNode IndexAt(int i)
		{
			if (i >= 0 && i < nodes.Count)
				return nodes[i];

			return null;
		}
		public T IndexAt<T>(int i) where T : ConfigNode
		{
			return IndexAt(i) as T;
		}
		public ConfigNode[] GetNodes()
		{
			return nodes.ToArray();
		}

		/// <summary>
		/// Every item, the last included, is followed by a comma; ReadList accepts that trailing
		/// comma.
		/// </summary>
		protected override void DoPrint(StreamWriter stream, int level)
		{
			stream.Write("[\n");

			for (int i = 0; i < nodes.Count; i++)
			{
				WriteIndent(stream, level + 1);
				nodes[i].Print(stream, level + 1);
				stream.Write(",\n");
			}

			WriteIndent(stream, level, "]");
		}
	}
	public class ConfigTreeNode : ConfigNode
	{
		private Dictionary<string, ConfigNode> nodes;

		public ConfigTreeNode(Dictionary<string, ConfigNode> nodes)
		{
			this.nodes = nodes;
		}

		public ConfigNode GetNode(string name)
		{
			ConfigNode node = null;

			if (nodes != null)
				nodes.TryGetValue(name, out node);

			return node;
		}
		public T GetNode<T>(string name) where T : ConfigNode
		{
			return GetNode(name) as T;
		}

		public Dictionary<string, ConfigNode> GetAllNodes()
		{
			return nodes;
		}

		public string[] GetKeys()
		{
			string[] keys = new string[nodes.Count];
			int i = 0;

			foreach (KeyValuePair<string, ConfigNode> pair in nodes)
				keys[i++] = pair.Key;

			return keys;
		}

		/// <summary>
		/// At level 0 no braces are written, so Print(stream, 0) on a parsed tree produces the
		/// shape Parse reads. Entries are still indented one level.
		/// </summary>
		protected override void DoPrint(StreamWriter stream, int level)
		{
			if (level > 0)
				stream.Write("{\n");

			foreach (KeyValuePair<string, ConfigNode> pair in nodes)
			{
				WriteIndent(stream, level + 1, pair.Key + ": ");
				pair.Value.Print(stream, level + 1);
				stream.Write(";\n");
			}

			if (level > 0)
				WriteIndent(stream, level, "}");
		}
	}
}
