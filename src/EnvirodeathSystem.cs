/*
 * Collects targets for each named death mode every frame and, in late update, signals each
 * Envirodeathable when it first becomes a target. While it stays a target it is signalled again
 * each frame until a SendDeath call returns true. Callers push full targets, or potential targets
 * with flag bits that combine into a full target. DeathMode keeps this frame's targets in
 * newTargets and carried targets in oldTargets, and lists in ignoreTargets those already signalled
 * with success so they are skipped until they drop out. The single instance is found or made
 * through SystemRoot on first access.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnvirodeathSystem : UpdateBehaviour, ILateUpdatable {
    private static EnvirodeathSystem instance;

    public static EnvirodeathSystem Instance {
        get {
            if(instance == null) {
                instance = SystemRoot.FindOrMakeSystemObject<EnvirodeathSystem>("HandSqueezyDeathSystem", false);
            }

            return instance;
        }
    }

    private List<DeathMode> allModes = new List<DeathMode>();

    /// <summary>
    /// A linear search that creates and keeps a mode on first use; modes are never removed.
    /// </summary>
    private DeathMode GetMode(string mode) {
        for(int i = allModes.Count - 1; i >= 0; --i) {
            if(allModes[i].mode == mode) {
                return allModes[i];
            }
        }

        DeathMode dm = new DeathMode(mode);

        allModes.Add(dm);

        return dm;
    }

    public void PushTarget(string mode, Envirodeathable target) {
        GetMode(mode).PushTarget(target);
    }

    public void PushPotentialTarget(string mode, Envirodeathable target, int flag) {
        GetMode(mode).PushMaybeTarget(target, flag);
    }

    void ILateUpdatable.LateUpdateObject() {
        for(int i = allModes.Count - 1; i >= 0; --i) {
            allModes[i].Update();
        }
    }

    private class DeathMode {
        public string mode;

        private List<Envirodeathable> newTargets = new List<Envirodeathable>();
        private List<Envirodeathable> oldTargets = new List<Envirodeathable>();
        private HashSet<Envirodeathable> ignoreTargets = new HashSet<Envirodeathable>();

        private List<MaybeTarget> maybeTargets = new List<MaybeTarget>();

        public DeathMode(string mode) {
            this.mode = mode;
        }

        /// <summary>
        /// Returns false when the target was already pushed this frame.
        /// </summary>
        public bool PushTarget(Envirodeathable target) {
            for(int i = newTargets.Count - 1; i >= 0; --i) {
                if(newTargets[i] == target) {
                    return false;
                }
            }

            newTargets.Add(target);

            return true;
        }

        /// <summary>
        /// Flag 1 and flag 2 are collected per target. Pushing 1 stores flags 1; pushing 2 later
        /// makes 3, which moves the target into newTargets. Repeating a flag that is already set
        /// returns false.
        /// </summary>
        public bool PushMaybeTarget(Envirodeathable target, int flag) {
            for(int i = newTargets.Count - 1; i >= 0; --i) {
                if(newTargets[i] == target) {
                    return false;
                }
            }

            for(int i = maybeTargets.Count - 1; i >= 0; --i) {
                MaybeTarget mt = maybeTargets[i];

                if(mt.target == target) {
                    if((mt.flags & flag) != 0) {
                        return false;
                    }
                    else {
                        mt.flags |= flag;

                        if(mt.flags == 3) {
                            maybeTargets.RemoveAt(i);
                            newTargets.Add(target);
                            return true;
                        }
                        else {
                            // MaybeTarget is a struct, so the changed copy must be written back
                            // into the list.
                            maybeTargets[i] = mt;
                            return true;
                        }
                    }
                }
            }

            MaybeTarget pt = new MaybeTarget();

            pt.target = target;
            pt.flags = flag;

            maybeTargets.Add(pt);

            return true;
        }

        private struct MaybeTarget {
            public Envirodeathable target;
            public int flags;
        }

        public void Update() {
            // Potential targets last one frame, so halves pushed in different frames never
            // combine.
            if(maybeTargets.Count > 0) {
                maybeTargets.Clear();
            }

            if(oldTargets.Count > 0) {
                for(int i = oldTargets.Count - 1; i >= 0; --i) {
                    Envirodeathable env = oldTargets[i];

                    // Once a target drops out, it is also removed from ignoreTargets, so
                    // re-entering signals it again.
                    if(!newTargets.Contains(env)) {
                        ignoreTargets.Remove(env);

                        oldTargets.RemoveAt(i);
                    }
                    else if(!ignoreTargets.Contains(env)) {
                        Envirodeathable.DeathData ddata = new Envirodeathable.DeathData();

                        ddata.mode = mode;

                        if(env.SendDeath(ddata)) {
                            ignoreTargets.Add(env);
                        }
                    }
                }
            }

            if(newTargets.Count > 0) {
                Envirodeathable.DeathData ddata = new Envirodeathable.DeathData();

                ddata.mode = mode;

                for(int i = newTargets.Count - 1; i >= 0; --i) {
                    Envirodeathable env = newTargets[i];

                    // Only targets not already carried get their first signal here; carried ones
                    // were handled above, so each target is signalled at most once per frame.
                    if(!oldTargets.Contains(env)) {
                        oldTargets.Add(env);

                        if(env.SendDeath(ddata)) {
                            ignoreTargets.Add(env);
                        }
                    }
                }

                newTargets.Clear();
            }
        }
    }
}
