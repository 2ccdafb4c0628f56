/*
 * Holds an entity's runtime state; its event, modifier and drop-table helpers are created on first
 * access. Load rebuilds stateVars from the "vars" section of the local saver and then of the level
 * saver, so a key found in both keeps the level value. Save splits the vars back out: keys listed
 * in levelVars go to the level saver and the rest go to the local one. Because this is a struct, a
 * lazy getter stores its new object only in the instance it runs on, and a copy keeps its own null
 * field.
 */
using System.Collections.Generic;

struct EntityStateData {
    public EntityAction currentAction;
    public int currentPriority;
    public float targetRotation;
    public bool deathSignal;
    public bool activated;

    public List<object> floorReleasers;
    public Dictionary<string, int> stateVars;
    public List<Moveable> moverStack;

    public TimerOwner localTimers;

    private EntityEventsOwner localEvents;
    public EntityEventsOwner LocalEvents {
        get {
            if(localEvents == null) {
                localEvents = new EntityEventsOwner();
            }

            return localEvents;
        }
    }

    private EntityDataModifier localMods;
    public EntityDataModifier LocalMods {
        get {
            if(localMods == null) {
                localMods = new EntityDataModifier();
            }

            return localMods;
        }
    }

    private DropTableContext dropContext;
    public DropTableContext DropContext {
        get {
            if(dropContext == null) {
                dropContext = new DropTableContext();
            }

            return dropContext;
        }
    }

    public void Load(IDataSaver local, IDataSaver level, List<string> levelVars) {
        IDataSaver varSaver = local.GetLocalSaver("vars");

        string[] keys = varSaver.GetAllDataKeys();

        Dictionary<string, int> dict = new Dictionary<string, int>();

        for(int i = 0; i < keys.Length; ++i) {
            dict[keys[i]] = varSaver.LoadInt(keys[i]);
        }

        varSaver = level.GetLocalSaver("vars");

        keys = varSaver.GetAllDataKeys();

        for(int i = 0; i < keys.Length; ++i) {
            dict[keys[i]] = varSaver.LoadInt(keys[i]);
        }

        stateVars = dict;

        // Drop tables are loaded only when that section was saved; otherwise the context is not
        // created here.
        if(local.HasLocalSaver("droptables")) {
            DropContext.LoadState(local.GetLocalSaver("droptables"));
        }
    }

    public void Save(IDataSaver local, IDataSaver level, List<string> levelVars) {
        IDataSaver lSaver = local.GetLocalSaver("vars");
        IDataSaver gSaver = level.GetLocalSaver("vars");

        // stateVars must already be assigned, for example by Load, or the foreach throws
        // NullReferenceException.
        foreach(KeyValuePair<string, int> pair in stateVars) {
            if(levelVars.Contains(pair.Key)) {
                gSaver.SaveInt(pair.Key, pair.Value);
            }
            else {
                lSaver.SaveInt(pair.Key, pair.Value);
            }
        }

        // Drop-table state is written only if the context was ever created.
        if(dropContext != null) {
            IDataSaver dropSaver = local.GetLocalSaver("droptables");

            dropContext.SaveState(dropSaver);
        }
    }
}
