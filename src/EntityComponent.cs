/*
 * Base for per-entity components: each public entry point forwards to an overridable protected
 * hook, so subclasses override only the hooks they need.
 */
using UnityEngine;

public abstract class EntityComponent : UpdateBehaviour {
    [SerializeField]
    private int _activationPrio;

    protected Entity owner;

    public int ActivationPrio { get { return _activationPrio; } }
    
    protected virtual void DoEnable(Entity owner) {
        
    }
    
    public void Enable(Entity owner) {
        // The owner is stored before DoEnable runs, so the hook and all later calls can use it.
        this.owner = owner;
        DoEnable(owner);
    }
    
    protected virtual void DoActivate() {
        
    }
    
    public void Activate() {
        DoActivate();
    }
    
    protected virtual void DoDeactivate() {
        
    }
    
    public void Deactivate() {
        DoDeactivate();
    }

    protected virtual void DoReadSaveData(IDataSaver local, IDataSaver level) {
        
    }
    
    public void ReadSaveData(IDataSaver local, IDataSaver level) {
        DoReadSaveData(local, level);
    }
    
    protected virtual void DoWriteSaveData(IDataSaver local, IDataSaver level) {
        
    }
    
    public void WriteSaveData(IDataSaver local, IDataSaver level) {
        DoWriteSaveData(local, level);
    }
}
