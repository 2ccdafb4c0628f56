/*
 * Loads a module's settings file and exposes its sections and resolved directories, with helpers
 * for copying and checking directories. Load locates the file from the module folder's name and
 * parses it with ConfigNode.Parse. The constructor then takes the meta, postbuild, import and
 * build sections and resolves each entry of meta's dir section against the file's folder. Missing
 * sections leave null properties, and missing values read as empty strings.
 */
using System.IO;
using System.Collections.Generic;
using Config;

namespace Module
{
	class Utils
	{
		public static string CombinePath(string a, string b)
		{
			// The result uses '/' as its only separator, so 'a\b' with 'c' gives 'a/b/c'.
			return Path.Combine(a, b).Replace('\\', '/');
		}
		public static void EnsureDirectory(string path)
		{
			string dir = Path.GetDirectoryName(path);

			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
		}

		/// <summary>
		/// Walks the tree with a stack of source-target pairs, creating each target directory and
		/// overwriting existing files. The returned list holds every created directory and copied
		/// file, with the target root first.
		/// </summary>
		public static List<string> CopyDirectory(string source, string target)
		{
			List<string> copies = new List<string>();

			Stack<KeyValuePair<string, string>> dirStack = new Stack<KeyValuePair<string, string>>();
			dirStack.Push(new KeyValuePair<string, string>(source, target));

			while (dirStack.Count > 0)
			{
				KeyValuePair<string, string> pair = dirStack.Pop();
				Directory.CreateDirectory(pair.Value);
				copies.Add(pair.Value);

				foreach (string file in Directory.GetFiles(pair.Key, "*.*"))
				{
					string dest = CombinePath(pair.Value, Path.GetFileName(file));
					File.Copy(file, dest, true);

					copies.Add(dest);
				}

				foreach (string dir in Directory.GetDirectories(pair.Key))
					dirStack.Push(new KeyValuePair<string, string>(dir, CombinePath(pair.Value, Path.GetFileName(dir))));
			}

			return copies;
		}
		public static bool IsDirectoryEmpty(string path)
		{
			string[] dirs = Directory.GetDirectories(path);

			if (dirs.Length > 0)
				return false;

			string[] files = Directory.GetFiles(path, "*.*");
			return (files.Length == 0);
		}
	}

	class ModuleConfig
	{
		private ConfigTreeNode metaData;
		private ConfigTreeNode postBuild;
		private ConfigTreeNode importData;
		private ConfigTreeNode buildData;

		private string name;
		private string srcDir;
		private string dataDir;

		private Dictionary<string, string> allDirs = new Dictionary<string, string>();
		private Dictionary<string, string> allMeta = new Dictionary<string, string>();

		private ModuleConfig(ConfigTreeNode cfg, string basePath)
		{
			metaData = cfg.GetNode<ConfigTreeNode>("meta");
			postBuild = cfg.GetNode<ConfigTreeNode>("postbuild");
			importData = cfg.GetNode<ConfigTreeNode>("import");
			buildData = cfg.GetNode<ConfigTreeNode>("build");

			// This is empty when there is no meta section or no text 'name' entry.
			name = GetValueNode(metaData, "name");

			if (metaData != null)
			{
				ConfigTreeNode dirNode = metaData.GetNode<ConfigTreeNode>("dir");

				// Without a dir section, SrcDir and DataDir stay null and GetAllDirs stays empty.
				if (dirNode != null)
				{
					// A missing 'srcdir' gives an empty value, which makes the result the base
					// path itself. An absolute entry replaces the base path, since Path.Combine
					// does so.
					srcDir = Utils.CombinePath(basePath, GetValueNode(dirNode, "srcdir"));
					dataDir = Utils.CombinePath(basePath, GetValueNode(dirNode, "datadir"));

					foreach (string key in dirNode.GetKeys())
						allDirs[key] = Utils.CombinePath(basePath, GetValueNode(dirNode, key));
				}

				// Only text entries are kept; the typed lookup returns null for the dir section
				// and other nested entries.
				foreach (string key in metaData.GetKeys())
				{
					ConfigTextNode node = metaData.GetNode<ConfigTextNode>(key);

					if (node != null)
						allMeta[key] = node.Value;
				}
			}
		}

		private static string GetValueNode(ConfigTreeNode node, string name)
		{
			if (node != null)
			{
				ConfigTextNode valueNode = node.GetNode<ConfigTextNode>(name);

				if (valueNode != null)
					return valueNode.Value;
			}

			return string.Empty;
		}

		public ConfigTreeNode MetaData
		{
			get
			{
				return metaData;
			}
		}
		public ConfigTreeNode PostBuild
		{
			get
			{
				return postBuild;
			}
		}
		public ConfigTreeNode Import
		{
			get
			{
				return importData;
			}
		}
		public ConfigTreeNode Build
		{
			get
			{
				return buildData;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}
		public string SrcDir
		{
			get
			{
				return srcDir;
			}
		}
		public string DataDir
		{
			get
			{
				return dataDir;
			}
		}

		public Dictionary<string, string> GetAllDirs()
		{
			return allDirs;
		}
		public Dictionary<string, string> GetAllMeta()
		{
			return allMeta;
		}

		public static ModuleConfig Load(string basePath)
		{
			// For basePath 'mods/foo' the file read is 'mods/foo/foo.txt', and paths are resolved
			// against the full path of 'mods/foo'.
			string name = Path.GetFileNameWithoutExtension(basePath);
			string path = basePath + @"/" + name + ".txt";

			string absPath = Path.GetFullPath(path);
			absPath = Path.GetDirectoryName(absPath);

			using (StreamReader stream = new StreamReader(path))
				return new ModuleConfig(ConfigNode.Parse(stream), absPath);
		}
	}
}
