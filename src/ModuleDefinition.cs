/*
 * An editor-side asset that names a module and drives its import, unload, pre-build and post-build
 * steps. It loads the Module from "Modules/<name>" once, caches it, and builds the key-value
 * context its actions read. Import contexts point "tgtdir" at "Assets/Modules/<name>". Build
 * contexts add output paths derived from the build file. Both kinds add the module's standard
 * folders under Assets.
 */
using Module;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[PersistentScriptableObject]
public class ModuleDefinition : ScriptableObject
{
    /// <summary>
    /// Its own values override those of the wrapped context. Without a wrapped context, unknown
    /// names resolve to an empty string and Execute does nothing.
    /// </summary>
    private class DataContext : IModuleContext
    {
        private IModuleContext ctx;
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public DataContext(IModuleContext ctx)
        {
            this.ctx = ctx;
        }

        public string GetValue(string name)
        {
            string re;

            if (values.TryGetValue(name, out re))
                return re;
            else if (ctx != null)
                return ctx.GetValue(name);
            else
                return string.Empty;
        }

        public void Execute(string action, string[] args)
        {
            if (ctx != null)
                ctx.Execute(action, args);
        }

        public void AddData(string key, string value)
        {
            values[key] = value;
        }
    }

    [SerializeField]
    private string _moduleName;
    /// <summary>
    /// Falls back to the asset's own name when no explicit name is set.
    /// </summary>
    public string ModuleName
    {
        get { return string.IsNullOrEmpty(_moduleName) ? base.name : _moduleName; }
    }

    private static readonly string ModuleOutPath = "Assets/Modules/";
    private static readonly string ModuleBasePath = "Modules/";

    private string OutPath
    {
        get { return ModuleOutPath + ModuleName; }
    }

    private string EditorPath
    {
        get { return "Assets/Editor/Modules/" + ModuleName; }
    }

    private string ResourcePath
    {
        get { return "Assets/Resources/Modules/" + ModuleName; }
    }

    private string MakePluginPath(string type)
    {
        return "Assets/Plugins/" + type + "/Modules/" + ModuleName;
    }

    private string PluginPath
    {
        get { return "Assets/Plugins/Modules/" + ModuleName; }
    }

    private string Plugin86Path
    {
        get { return MakePluginPath("x86"); }
    }

    private string Plugin64Path
    {
        get { return MakePluginPath("x86_64"); }
    }

    private string PluginAndroidPath
    {
        get { return MakePluginPath("Android"); }
    }

    private string PluginIOSPath
    {
        get { return MakePluginPath("iOS"); }
    }

    public string ModulePath
    {
        get { return ModuleBasePath + ModuleName; }
    }

    /// <summary>
    /// True once an import has written its .mdd file under OutPath.
    /// </summary>
    public bool IsLoaded
    {
        get { return Module.Module.IsLoaded(OutPath); }
    }

    public void Load(bool refresh = true)
    {
        Module.Module mod = GetModule();
        mod.ExecuteImportAction(GetImportCtx());
    }

    /// <summary>
    /// Unload must see the same OutPath as Load, because it reads the .mdd records written there.
    /// </summary>
    public void Unload(bool refresh = true)
    {
        Module.Module mod = GetModule();
        mod.UndoImportAction(GetImportCtx());
    }

    /// <summary>
    /// The caller's context is wrapped, so its values reach the build actions unless a path added
    /// here overrides them.
    /// </summary>
    public void PreBuild(string buildPath, string platform, IModuleContext ctx)
    {
        Module.Module mod = GetModule();
        mod.ExecuteBuildAction(GetBuildCtx(buildPath, platform, ctx));
    }

    public void PostBuild(string buildPath, string platform)
    {
        Module.Module mod = GetModule();
        mod.ExecutePostBuildAction(GetBuildCtx(buildPath, platform));
    }

    public ModuleRuntimeData GetRuntimeData()
    {
        return Module.Module.GetRuntimeData(ModuleName);
    }

    private Module.Module savedModule;

    public void ClearCache()
    {
        savedModule = null;
    }

    /// <summary>
    /// The cached module is kept even if the config file changes; ClearCache makes the next call
    /// reload it.
    /// </summary>
    private Module.Module GetModule()
    {
        if (savedModule == null)
            savedModule = Module.Module.Load(ModulePath);
        return savedModule;
    }

    /// <summary>
    /// rootdir is the project folder. Application.dataPath ends in "/Assets", so cutting at the
    /// last '/' turns "C:/Proj/Assets" into "C:/Proj".
    /// </summary>
    private void AddBasicDirs(DataContext ctx)
    {
        string modulesPath = Application.dataPath;
        modulesPath = modulesPath.Substring(0, modulesPath.LastIndexOf('/'));

        ctx.AddData("rootdir", modulesPath);
        ctx.AddData("editordir", EditorPath);
        ctx.AddData("plugindir", PluginPath);
        ctx.AddData("plugindir_x86", Plugin86Path);
        ctx.AddData("plugindir_x86_64", Plugin64Path);
        ctx.AddData("plugindir_android", PluginAndroidPath);
        ctx.AddData("plugindir_ios", PluginIOSPath);
        ctx.AddData("resdir", ResourcePath);
    }

    private DataContext GetImportCtx(IModuleContext baseCtx = null)
    {
        DataContext ctx = new DataContext(baseCtx);
        ctx.AddData("tgtdir", OutPath);

        AddBasicDirs(ctx);
        return ctx;
    }

    /// <summary>
    /// Paths derive from the built player file. For example, "Builds/Game.exe" gives outdir
    /// "Builds", outdatadir "Builds/Game_Data" and outplugindir "Builds/Game_Data/Plugins".
    /// </summary>
    private DataContext GetBuildCtx(string buildPath, string platform, IModuleContext baseCtx = null)
    {
        DataContext ctx = new DataContext(baseCtx);
        ctx.AddData("platform", platform);

        string rootDir = Path.GetDirectoryName(buildPath);
        ctx.AddData("outdir", rootDir);

        string buildName = Path.GetFileNameWithoutExtension(buildPath);
        string dataDir = rootDir + "/" + buildName + "_Data";
        string pluginDir = dataDir + "/Plugins";

        ctx.AddData("outdatadir", dataDir);
        ctx.AddData("outplugindir", pluginDir);

        Debug.Log("outdir: " + rootDir);
        Debug.Log("outdata: " + dataDir);
        Debug.Log("outplugs: " + pluginDir);

        AddBasicDirs(ctx);
        return ctx;
    }
}
