/*
 * Base for parts of a status effect: each public method forwards to a protected virtual hook that
 * does nothing by default, so subclasses override only the stages they need. MakeData returns a
 * subclass's own state object, null by default. Each other hook takes a state argument, which
 * DropHandlerStatus casts back to the type its DoMakeData created.
 */
using UnityEngine;

public abstract class StatusComponent : MonoBehaviour {
  protected StatusObject owner;

  protected virtual object DoMakeData() { return null; }
  public object MakeData() {
    return DoMakeData();
  }

  protected virtual void DoEnable(StatusObject owner) { }
  public void Enable(StatusObject owner) {
    // The owner is stored before DoEnable so overrides can already use it.
    this.owner = owner;
    DoEnable(owner);
  }

  protected virtual void DoActivate(Status data, object state) { }
  public void Activate(Status data, object state) {
    DoActivate(data, state);
  }

  protected virtual void DoDeactivate(Status data, bool cancel, object state) { }
  public void Deactivate(Status data, bool cancel, object state) {
    DoDeactivate(data, cancel, state);
  }

  protected virtual void DoSaveState(IDataSaver saver, Status data, object state) { }
  public void SaveState(IDataSaver saver, Status data, object state) {
    DoSaveState(saver, data, state);
  }

  protected virtual void DoReadState(IDataSaver saver, Status data, object state) { }
  public void ReadState(IDataSaver saver, Status data, object state) {
    DoReadState(saver, data, state);
  }

  /// <summary>
  /// Returns false unless overridden.
  /// </summary>
  protected virtual bool DoUpdate(Status data, float dt, object state) { return false; }
  public bool UpdateState(Status data, float dt, object state) {
    return DoUpdate(data, dt, state);
  }

  protected virtual void DoRefreshGfx(Status data, object state) { }
  public void RefreshGfx(Status data, object state) {
    DoRefreshGfx(data, state);
  }
}
