/*
 * Loads a module config and turns its import, build and post-build "exec" lists into parsed
 * actions. The actions copy files, copy source trees, forward scene commands, register init
 * functions or branch on a condition. They run through a wrapper context that adds the config's
 * meta values, and each one writes what it did into an ActionCtx record. For import, those records
 * are written to a .mdd file in the target directory. Undoing the import reads that file back so
 * each action can reverse its own work, last action first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Config;
using UnityEngine;

namespace Module
{
    internal class Module
    {
        /// <summary>
        /// An argument built from literal pieces and bracketed names. Names are looked up in the
        /// context each time the value is read, so one parsed argument can resolve to different
        /// paths in different contexts.
        /// </summary>
        private class StringArg
        {
            private struct StringData
            {
                public string value;
                /// <summary>
                /// True for literal text, false for a name to resolve through the context.
                /// </summary>
                public bool abs;

                public StringData(string value, bool abs)
                {
                    this.value = value;
                    this.abs = abs;
                }
            }

            private List<StringData> data;

            private StringArg(List<StringData> data)
            {
                this.data = data;
            }

            /// <summary>
            /// Concatenates the pieces in order. For example, a name piece "tgtdir" followed by the
            /// literal "/a.dll" yields the tgtdir value followed by "/a.dll".
            /// </summary>
            public string GetValue(IModuleContext ctx)
            {
                string re = string.Empty;

                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i].abs)
                        re += data[i].value;
                    else
                        re += ctx.GetValue(data[i].value);
                }

                return re;
            }

            /// <summary>
            /// Reads one space-delimited token starting at index and leaves index just past the
            /// space, or at the end of the input, so repeated calls walk the arguments from left to
            /// right. Inside the token, text between '[' and ']' becomes a name piece and other
            /// text becomes a literal piece; the brackets themselves are dropped. Example:
            /// "[srcdir]/x.txt [tgtdir]" read from 0 gives the name "srcdir" and the literal
            /// "/x.txt", and sets index to 15.
            /// </summary>
            public static StringArg ReadArg(string input, ref int index)
            {
                // Null or empty input gives an argument that resolves to an empty string, and
                // index stays where it was.
                if (string.IsNullOrEmpty(input))
                    return new StringArg(new List<StringData>());

                int start = index;
                index = input.IndexOf(' ', index);

                // With no further space, the rest of the input is the last token.
                if (index == -1)
                    index = input.Length;
                else
                    index++;

                string part = input.Substring(start, index - start).Trim();
                List<StringData> data = new List<StringData>();
                string curStr = string.Empty;
                bool inStr = false;

                for (int i = 0; i < part.Length; i++)
                {
                    char next = part[i];

                    // A '[' starts a name, and any literal gathered so far is flushed first. A
                    // second '[' inside a name is kept as ordinary text.
                    if (next == '[' && !inStr)
                    {
                        if (!string.IsNullOrEmpty(curStr))
                            data.Add(new StringData(curStr, true));
                        curStr = string.Empty;
                        inStr = true;
                    }
                    else if (next == ']' && inStr)
                    {
                        if (!string.IsNullOrEmpty(curStr))
                            data.Add(new StringData(curStr, false));
                        curStr = string.Empty;
                        inStr = false;
                    }
                    else
                        curStr += next;
                }

                // Leftover text counts as literal, including the text after an unclosed '['. For
                // example, "a[b" gives the literals "a" and "b".
                if (!string.IsNullOrEmpty(curStr))
                    data.Add(new StringData(curStr, true));

                return new StringArg(data);
            }
        }

        /// <summary>
        /// Base class for one parsed command. The static table maps the first word of a command
        /// line to the parser for that kind of command.
        /// </summary>
        private abstract class ModuleAction
        {
            private static Dictionary<string, ParseFunc> actions;

            static ModuleAction()
            {
                var a = new Dictionary<string, ParseFunc>();
                a.Add("copy", CopyAction.Parse);
                a.Add("copysrc", CopySrcAction.Parse);
                a.Add("scenes", SceneAction.Parse);
                a.Add("addinit", AddInitAction.Parse);
                a.Add("refresh", RefreshAction.Parse);
                actions = a;
            }

            /// <summary>
            /// Splits a command line at the first space into a name and the trimmed remainder, and
            /// passes both to the registered parser. For example, "copy [a] [b]" gives the name
            /// "copy" and the args "[a] [b]". An unknown name returns null, which the action list
            /// logs as an invalid action.
            /// </summary>
            public static ModuleAction Parse(Module module, string data)
            {
                int endIndex = data.TrimStart().IndexOf(' ');

                if (endIndex == -1)
                    endIndex = data.Length;

                string name = data.Substring(0, endIndex);

                ParseFunc func;

                if (actions.TryGetValue(name, out func))
                {
                    // When no text follows the name, the parser gets an empty args string.
                    string args = endIndex + 1 < data.Length ? data.Substring(endIndex + 1).Trim() : string.Empty;
                    return func(module, name, args);
                }

                return null;
            }

            public delegate ModuleAction ParseFunc(Module module, string action, string args);
            protected Module module;

            protected ModuleAction(Module module)
            {
                this.module = module;
            }

            /// <summary>
            /// Execute must record into outCtx whatever Undo will later need; Undo receives an
            /// ActionCtx rebuilt from that record.
            /// </summary>
            public abstract void Execute(IModuleContext ctx, ActionCtx outCtx);
            public abstract void Undo(IModuleContext ctx, ActionCtx outCtx);
        }

        /// <summary>
        /// Copies one file, overwriting the target.
        /// </summary>
        private class CopyAction : ModuleAction
        {
            private StringArg from;
            private StringArg to;

            private CopyAction(Module module, StringArg from, StringArg to)
                : base(module)
            {
                this.from = from;
                this.to = to;
            }

            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
                string fromPath = from.GetValue(ctx);
                string toPath = to.GetValue(ctx);

                if (File.Exists(fromPath))
                {
                    module.Log("Module.Copy " + fromPath + " -> " + toPath);
                    // File.Copy does not create missing folders, so the target folder is created
                    // first.
                    Directory.CreateDirectory(Path.GetDirectoryName(toPath));
                    File.Copy(fromPath, toPath, true);
                }
                else
                    module.LogError("Module.Copy: File not found: " + fromPath);
            }

            /// <summary>
            /// Deletes the target path, resolved again from the context rather than from a record.
            /// It therefore depends on the context giving the same values as it did at execution.
            /// </summary>
            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
                string toPath = to.GetValue(ctx);

                if (File.Exists(toPath))
                {
                    module.Log("Undo Module.Copy " + toPath);
                    File.Delete(toPath);
                }
            }

            public static ModuleAction Parse(Module module, string action, string args)
            {
                int index = 0;
                // Takes two arguments in order, source then target. A missing argument resolves to
                // an empty string.
                StringArg from = StringArg.ReadArg(args, ref index);
                StringArg to = StringArg.ReadArg(args, ref index);

                return new CopyAction(module, from, to);
            }
        }

        /// <summary>
        /// Copies a whole directory and stores the list returned by Utils.CopyDirectory under
        /// "files"; Undo deletes from that list.
        /// </summary>
        private class CopySrcAction : ModuleAction
        {
            private StringArg from;
            private StringArg to;

            private CopySrcAction(Module module, StringArg from, StringArg to)
                : base(module)
            {
                this.from = from;
                this.to = to;
            }

            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
                string fromPath = from.GetValue(ctx);
                string toPath = to.GetValue(ctx);

                if (Directory.Exists(fromPath))
                {
                    module.Log("Module.CopySrc: " + fromPath + " -> " + toPath);
                    List<string> files = Utils.CopyDirectory(fromPath, toPath);
                    // Without this record Undo has nothing to delete, since an import undo reads
                    // the list back from the .mdd file.
                    outCtx.SaveList("files", files);
                }
                else
                    module.LogError("Module.CopySrc: Directory not found: " + fromPath);
            }

            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
                // After the round trip through the .mdd file, the record arrives as a list of text
                // nodes.
                ConfigListNode files = outCtx.GetValue("files") as ConfigListNode;

                if (files != null)
                {
                    int filesDeleted = 0;
                    int metasDeleted = 0;
                    int foldersDeleted = 0;

                    List<string> folders = new List<string>();

                    // Walks the record backwards, deleting files right away and setting
                    // directories aside until their contents are gone.
                    for (int i = files.Length - 1; i >= 0; i--)
                    {
                        string file = files.IndexAt<ConfigTextNode>(i).Value;

                        if (Directory.Exists(file))
                            folders.Add(file);
                        else if (File.Exists(file))
                        {
                            File.Delete(file);
                            filesDeleted++;

                            // For an ordinary file, the Unity .meta companion is removed as well.
                            // A path containing ".meta" anywhere skips this step.
                            if (file.IndexOf(".meta") == -1)
                            {
                                string meta = file + ".meta";

                                if (File.Exists(meta))
                                {
                                    File.Delete(meta);
                                    metasDeleted++;
                                }
                            }
                        }
                    }

                    // Folders are tried in the reverse of their recorded order and removed only
                    // when empty. A folder that still holds other files survives, and so does its
                    // .meta file.
                    for (int i = 0; i < folders.Count; i++)
                    {
                        string folder = folders[i];

                        if (Utils.IsDirectoryEmpty(folder) && Directory.Exists(folder))
                        {
                            Directory.Delete(folder);
                            foldersDeleted++;

                            string meta = folder + ".meta";
                            if (File.Exists(meta))
                            {
                                File.Delete(meta);
                                metasDeleted++;
                            }
                        }
                    }

                    module.Log("Undo Module.CopySrc: Deleted " + filesDeleted + " files, " + metasDeleted + " meta files, " + foldersDeleted + " folders");
                }
                else
                    module.Log("Undo Module.CopySrc: No file record written");
            }

            public static ModuleAction Parse(Module module, string action, string args)
            {
                int index = 0;
                StringArg from = StringArg.ReadArg(args, ref index);
                StringArg to = StringArg.ReadArg(args, ref index);

                return new CopySrcAction(module, from, to);
            }
        }

        /// <summary>
        /// Passes a scene command straight to the context's Execute.
        /// </summary>
        private class SceneAction : ModuleAction
        {
            private string mode;
            private string[] args;

            private SceneAction(Module module, string mode, string[] args)
                : base(module)
            {
                this.mode = mode;
                this.args = args;
            }

            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
                ctx.Execute(mode, args);
            }

            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
            }

            /// <summary>
            /// Maps the short subcommand to the action name the context receives, for example "add"
            /// to "addscenes".
            /// </summary>
            private static string GetAction(string name)
            {
                switch (name)
                {
                    case "prio":
                        return "prioscenes";
                    case "add":
                        return "addscenes";
                    case "del":
                        return "delscenes";
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Example: "add A B" becomes Execute("addscenes", ["A", "B"]). An unknown subcommand
            /// returns null, so the line is logged as invalid.
            /// </summary>
            public static ModuleAction Parse(Module module, string action, string args)
            {
                string[] parts = args.Split(' ');

                if (parts.Length > 0)
                {
                    string newAction = GetAction(parts[0]);

                    if (!string.IsNullOrEmpty(newAction))
                    {
                        // The remaining words, possibly none, become the arguments.
                        string[] args2 = new string[parts.Length - 1];
                        Array.Copy(parts, 1, args2, 0, args2.Length);
                        return new SceneAction(module, newAction, args2);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Adds a function name to the module's runtime-data asset on execute and removes it on
        /// undo.
        /// </summary>
        private class AddInitAction : ModuleAction
        {
            private string func;

            private AddInitAction(Module module, string func)
                : base(module)
            {
                this.func = func;
            }

            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
                // Passing false creates a new instance when no asset exists. Undo passes true, so
                // nothing is created just to remove a name.
                ModuleRuntimeData data = module.GetResourceAsset(false);

                if (data != null)
                    data.AddInit(func);
            }

            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
                ModuleRuntimeData data = module.GetResourceAsset(true);

                if (data != null)
                    data.RemoveInit(func);
            }

            /// <summary>
            /// The whole argument text, unparsed, is the function name.
            /// </summary>
            public static ModuleAction Parse(Module module, string action, string arg)
            {
                return new AddInitAction(module, arg);
            }
        }

        private class RefreshAction : ModuleAction
        {
            private StringArg asset;

            private RefreshAction(Module module, StringArg asset)
                : base(module)
            {
                this.asset = asset;
            }

            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
            }

            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
            }

            /// <summary>
            /// Reads a single argument in the same bracket syntax as copy.
            /// </summary>
            public static ModuleAction Parse(Module module, string action, string arg)
            {
                int index = 0;
                return new RefreshAction(module, StringArg.ReadArg(arg, ref index));
            }
        }

        /// <summary>
        /// A conditional block, built from a tree node rather than a command line. "check" holds
        /// "left op right", while "then" and the optional "else" hold nested action lists.
        /// </summary>
        private class IfAction : ModuleAction
        {
            private string arg1;
            private string arg2;
            private string op;
            private ModuleActionList thenAction;
            private ModuleActionList elseAction;

            private static Dictionary<string, int> dr;

            private IfAction(Module module, string arg1, string arg2, string op, ModuleActionList thenAction, ModuleActionList elseAction)
                : base(module)
            {
                this.arg1 = arg1;
                this.arg2 = arg2;
                this.op = op;
                this.thenAction = thenAction;
                this.elseAction = elseAction;
            }

            /// <summary>
            /// Requires both "check" and "then", and at least two words in check; otherwise it
            /// returns null, which the list skips without logging. Example: "$platform == Android"
            /// gives left "$platform", op "==" and right "Android".
            /// </summary>
            public static IfAction Parse(Module module, ConfigTreeNode node)
            {
                ConfigTextNode check = node.GetNode<ConfigTextNode>("check");
                ConfigListNode then = node.GetNode<ConfigListNode>("then");
                ConfigListNode els = node.GetNode<ConfigListNode>("else");

                if (check != null && then != null)
                {
                    string[] parts = check.Value.Split(' ');

                    if (parts.Length > 1)
                    {
                        string arg1 = parts[0];
                        string op = parts[1];
                        string arg2 = string.Empty;

                        // A missing right side compares against an empty string, so "$x ==" tests
                        // whether x is empty.
                        if (parts.Length > 2)
                            arg2 = parts[2];

                        ModuleActionList thenAction = new ModuleActionList(module, then);
                        ModuleActionList elseAction = null;

                        if (els != null)
                            elseAction = new ModuleActionList(module, els);

                        return new IfAction(module, arg1, arg2, op, thenAction, elseAction);
                    }
                }

                return null;
            }

            /// <summary>
            /// A leading '$' marks a context name, so "$platform" resolves to the "platform" value.
            /// Anything else is used as a literal.
            /// </summary>
            private static string Finalize(string arg, IModuleContext ctx)
            {
                if (arg.Length > 0 && arg[0] == '$')
                    return ctx.GetValue(arg.Substring(1));
                return arg;
            }

            /// <summary>
            /// "has" and "ihas" are substring tests, and "ihas" ignores case. An unknown operator
            /// counts as false.
            /// </summary>
            private bool IsTrue(IModuleContext ctx)
            {
                string arg1f = Finalize(arg1, ctx);
                string arg2f = Finalize(arg2, ctx);

                switch (op)
                {
                    case "==":
                        return arg1f == arg2f;
                    case "!=":
                        return arg1f != arg2f;
                    case "has":
                        return arg1f.Contains(arg2f);
                    case "ihas":
                        return arg1f.ToLower().Contains(arg2f.ToLower());
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Records which branch ran under "value" and the branch's per-action records under
            /// "result", so Undo can reverse the same branch with the same data. When the check
            /// fails and there is no else, nothing runs and "value" is not written.
            /// </summary>
            public override void Execute(IModuleContext ctx, ActionCtx outCtx)
            {
                // ctx2 collects the branch's records. "result" is written even when it is empty.
                var ctx2 = new ActionCtx();

                if (IsTrue(ctx))
                {
                    module.Log(arg1 + " " + op + " " + arg2 + " is true");
                    outCtx.SaveValue("value", "true");
                    thenAction.Execute(ctx, ctx2);
                }
                else if (elseAction != null)
                {
                    module.Log(arg1 + " " + op + " " + arg2 + " is false");
                    outCtx.SaveValue("value", "false");
                    elseAction.Execute(ctx, ctx2);
                }

                var results = ctx2.GetResultMap();
                outCtx.SaveMap("result", results);
            }

            public override void Undo(IModuleContext ctx, ActionCtx outCtx)
            {
                ConfigTextNode val = outCtx.GetValue("value") as ConfigTextNode;
                ConfigTreeNode node = outCtx.GetValue("result") as ConfigTreeNode;

                // A missing record becomes an empty map, so the branch is still undone, with an
                // empty context for each action.
                if (node == null)
                    node = new ConfigTreeNode(new Dictionary<string, ConfigNode>());

                ActionCtx ctx2 = new ActionCtx(node.GetAllNodes());

                // Anything other than a recorded "true" undoes the else branch, if there is one.
                if (val != null && val.Value == "true")
                    thenAction.Undo(ctx, ctx2);
                else if (elseAction != null)
                    elseAction.Undo(ctx, ctx2);
            }
        }

        /// <summary>
        /// An ordered list of actions parsed from a config list. Text entries are command lines,
        /// tree entries with mode "if" become conditionals, and other entries are dropped.
        /// </summary>
        private class ModuleActionList
        {
            private List<ModuleAction> actions;

            public ModuleActionList(Module module, ConfigListNode node)
            {
                this.actions = new List<ModuleAction>(node.Length);

                for (int i = 0; i < node.Length; i++)
                {
                    ConfigTextNode text = node.IndexAt<ConfigTextNode>(i);

                    if (text != null)
                    {
                        ModuleAction action = ModuleAction.Parse(module, text.Value);

                        if (action != null)
                            actions.Add(action);
                        else
                            module.LogError("Invalid action: " + text.Value);
                    }
                    else
                    {
                        // Each entry is tried as text first and then as a tree.
                        ConfigTreeNode tree = node.IndexAt<ConfigTreeNode>(i);

                        if (tree != null)
                        {
                            ConfigTextNode mode = tree.GetNode<ConfigTextNode>("mode");

                            if (mode != null)
                            {
                                var value = mode.Value;

                                // Only "if" is recognised; other modes are ignored without a log.
                                switch (value)
                                {
                                    case "if":
                                        var action = IfAction.Parse(module, tree);

                                        if (action != null)
                                            actions.Add(action);

                                        break;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Each action gets its own fresh record, stored in mainCtx under its position ("0",
            /// "1", ...) only if the action wrote something. Undo looks records up by the same
            /// positions, so changing the order or number of actions between execute and undo pairs
            /// records with the wrong actions.
            /// </summary>
            public void Execute(IModuleContext ctx, ActionCtx mainCtx)
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    ActionCtx context = new ActionCtx();
                    actions[i].Execute(ctx, context);
                    ConfigNode node = context.GetResult();

                    if (node != null)
                        mainCtx.SaveNode(i.ToString(), node);
                }
            }

            public void Undo(IModuleContext ctx, ActionCtx mainCtx)
            {
                // Reverse order undoes the last executed action first. An action with no record
                // gets an empty context.
                for (int i = actions.Count - 1; i >= 0; i--)
                {
                    ConfigTreeNode tree = mainCtx.GetValue(i.ToString()) as ConfigTreeNode;
                    ActionCtx context;

                    if (tree != null)
                        context = new ActionCtx(tree.GetAllNodes());
                    else
                        context = new ActionCtx();

                    actions[i].Undo(ctx, context);
                }
            }
        }

        /// <summary>
        /// A per-action record: a string-keyed map of config nodes that becomes a ConfigTreeNode
        /// for saving and is rebuilt from one when undoing.
        /// </summary>
        private class ActionCtx
        {
            private Dictionary<string, ConfigNode> nodes = new Dictionary<string, ConfigNode>();

            public ActionCtx()
            {
            }

            /// <summary>
            /// Uses the given map itself, so later saves write into it.
            /// </summary>
            public ActionCtx(Dictionary<string, ConfigNode> nodes)
            {
                this.nodes = nodes;
            }

            public void SaveNode(string key, ConfigNode value)
            {
                nodes[key] = value;
            }

            public void SaveValue(string key, string value)
            {
                nodes[key] = new ConfigTextNode(value);
            }

            public void SaveList(string key, List<ConfigNode> list)
            {
                nodes[key] = new ConfigListNode(list);
            }

            public void SaveList(string key, List<string> list)
            {
                var datas = new List<ConfigNode>(list.Count);

                for (int i = 0; i < list.Count; i++)
                    datas.Add(new ConfigTextNode(list[i]));

                SaveList(key, datas);
            }

            public void SaveMap(string key, Dictionary<string, ConfigNode> nodes)
            {
                this.nodes[key] = new ConfigTreeNode(nodes);
            }

            public ConfigNode GetValue(string key)
            {
                ConfigNode re;
                nodes.TryGetValue(key, out re);
                return re;
            }

            /// <summary>
            /// An empty record gives null, so callers skip storing it.
            /// </summary>
            public ConfigNode GetResult()
            {
                if (nodes.Count == 0)
                    return null;
                return new ConfigTreeNode(nodes);
            }

            /// <summary>
            /// Returns the live map, not a copy.
            /// </summary>
            public Dictionary<string, ConfigNode> GetResultMap()
            {
                return nodes;
            }
        }

        /// <summary>
        /// The context that actions see. Config meta entries appear as "meta.&lt;key&gt;" and
        /// config dirs as "meta.dir.&lt;key&gt;", and both override same-named values of the real
        /// context. All other lookups and every Execute call pass through.
        /// </summary>
        private class WrapperCtx : IModuleContext
        {
            private IModuleContext realCtx;
            private Dictionary<string, string> hardValues = new Dictionary<string, string>();

            public WrapperCtx(Module module, IModuleContext ctx)
            {
                this.realCtx = ctx;

                foreach (var data in module.config.GetAllMeta())
                    hardValues["meta." + data.Key] = data.Value;

                foreach (var data in module.config.GetAllDirs())
                    hardValues["meta.dir." + data.Key] = data.Value;
            }

            string IModuleContext.GetValue(string name)
            {
                string data;
                if (hardValues.TryGetValue(name, out data))
                    return data;
                return realCtx.GetValue(name);
            }

            void IModuleContext.Execute(string action, string[] args)
            {
                realCtx.Execute(action, args);
            }
        }

        private ModuleConfig config;
        private ModuleActionList postBuildAction;
        private ModuleActionList importAction;
        private ModuleActionList buildAction;

        /// <summary>
        /// All three lists are parsed when the module is built, so bad action lines are logged at
        /// that point.
        /// </summary>
        private Module(ModuleConfig config)
        {
            this.config = config;
            this.postBuildAction = GetAction(this, config.PostBuild);
            this.importAction = GetAction(this, config.Import);
            this.buildAction = GetAction(this, config.Build);
        }

        /// <summary>
        /// A phase with no node or no "exec" list yields null, which the execute and undo helpers
        /// treat as nothing to do.
        /// </summary>
        private static ModuleActionList GetAction(Module module, ConfigTreeNode node)
        {
            if (node != null)
            {
                var exec = node.GetNode<ConfigListNode>("exec");

                if (exec != null)
                    return new ModuleActionList(module, exec);
            }

            return null;
        }

        public string Name
        {
            get { return config.Name; }
        }

        public string SrcDir
        {
            get { return config.SrcDir; }
        }

        public string DataDir
        {
            get { return config.DataDir; }
        }

        /// <summary>
        /// Prefixes the module name so console output shows which module logged the message.
        /// </summary>
        public void Log(string s)
        {
            Debug.Log(Name + " " + s);
        }

        public void LogError(string s)
        {
            Debug.LogError(Name + " " + s);
        }

        /// <summary>
        /// A fresh wrapper is built for each run, combining the config meta with the given context.
        /// </summary>
        private static ActionCtx ExecuteAction(Module module, IModuleContext ctx, ModuleActionList action)
        {
            var outCtx = new ActionCtx();

            if (action != null)
            {
                var wrap = new WrapperCtx(module, ctx);
                action.Execute(wrap, outCtx);
            }

            return outCtx;
        }

        private static void UndoAction(Module module, IModuleContext ctx, ModuleActionList action, ActionCtx outCtx)
        {
            if (action != null)
            {
                var wrap = new WrapperCtx(module, ctx);
                action.Undo(wrap, outCtx);
            }
        }

        /// <summary>
        /// The import record file: dir combined with Name plus ".mdd".
        /// </summary>
        private string GetModuleFile(string dir)
        {
            return Utils.CombinePath(dir, Name + ".mdd");
        }

        /// <summary>
        /// The asset-database path of the same asset that GetRuntimeData loads through Resources.
        /// Resources.Load takes a path under a Resources folder, without extension.
        /// </summary>
        private static string GetResourceFile(string name)
        {
            return "Assets/Resources/Modules/" + name + "/" + name + "_data.asset";
        }

        public static ModuleRuntimeData GetRuntimeData(string name)
        {
            return Resources.Load<ModuleRuntimeData>("Modules/" + name + "/" + name + "_data");
        }

        /// <summary>
        /// When weak is true, only an existing asset is returned. When false, a new unsaved
        /// instance is used if none exists.
        /// </summary>
        private ModuleRuntimeData GetResourceAsset(bool weak)
        {
            ModuleRuntimeData data = GetRuntimeData(Name);

            if (data == null && !weak)
                data = ScriptableObject.CreateInstance<ModuleRuntimeData>();

            return data;
        }

        public void ExecutePostBuildAction(IModuleContext ctx)
        {
            ExecuteAction(this, ctx, postBuildAction);
        }

        public void UndoPostBuildAction(IModuleContext ctx)
        {
            UndoAction(this, ctx, postBuildAction, new ActionCtx());
        }

        /// <summary>
        /// Runs the import actions and writes their records under "import", together with
        /// "__modName", to the .mdd file in the context's "tgtdir". That file is what
        /// UndoImportAction replays and what IsLoaded checks for.
        /// </summary>
        public void ExecuteImportAction(IModuleContext ctx)
        {
            ActionCtx outCtx = new ActionCtx();
            ConfigNode result = ExecuteAction(this, ctx, importAction).GetResult();

            if (result != null)
                outCtx.SaveNode("import", result);

            outCtx.SaveValue("__modName", Name);
            // outCtx always holds "__modName", so toWrite is never null here.
            ConfigNode toWrite = outCtx.GetResult();

            string file = GetModuleFile(ctx.GetValue("tgtdir"));
            Utils.EnsureDirectory(file);

            using (StreamWriter writer = new StreamWriter(file))
                toWrite.Print(writer, 0);
        }

        /// <summary>
        /// Deletes a file and its Unity .meta companion, each only if present.
        /// </summary>
        private void DeleteAsset(string file)
        {
            if (File.Exists(file))
                File.Delete(file);

            file += ".meta";

            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>
        /// Reads the records before deleting the .mdd file and the runtime-data asset, then undoes
        /// the import actions with them. If there is no file, undo runs with empty records.
        /// </summary>
        public void UndoImportAction(IModuleContext ctx)
        {
            ConfigTreeNode results;
            string file = GetModuleFile(ctx.GetValue("tgtdir"));

            if (File.Exists(file))
            {
                using (StreamReader reader = new StreamReader(file))
                    results = ConfigNode.Parse(reader);
            }
            else
                results = new ConfigTreeNode(new Dictionary<string, ConfigNode>());

            DeleteAsset(file);
            DeleteAsset(GetResourceFile(Name));

            ConfigTreeNode importNode = results.GetNode<ConfigTreeNode>("import");
            ActionCtx outCtx;

            if (importNode != null)
                outCtx = new ActionCtx(importNode.GetAllNodes());
            else
                outCtx = new ActionCtx();

            UndoAction(this, ctx, importAction, outCtx);
        }

        public void ExecuteBuildAction(IModuleContext ctx)
        {
            ExecuteAction(this, ctx, buildAction);
        }

        /// <summary>
        /// Looks for "&lt;folder name&gt;.mdd" inside path, whereas the import writes "&lt;module
        /// Name&gt;.mdd" into tgtdir. The two agree when the folder is named after the module.
        /// </summary>
        public static bool IsLoaded(string path)
        {
            string dir = Path.GetFileName(path);
            return File.Exists(Utils.CombinePath(path, dir + ".mdd"));
        }

        public static Module Load(string path)
        {
            return new Module(ModuleConfig.Load(path));
        }
    }
}
