/*
 * One active status on an entity: it drives its StatusObject through activation, per-frame updates
 * and deactivation, and holds opaque per-instance state for it.
 */
using System;
using UnityEngine;

public class Status {
  private StatusType type;
  private Entity entity;
  private StatusObject status;
  private bool isStopped;

  private object[] stateData;

  public Status(Entity ent, StatusObject dataObj, StatusType type) {
    entity = ent;
    status = dataObj;
    this.type = type;

    //do this last as it may raise events right away
    status.ActivateObject(this);
  }

  public StatusType Type {
    get {
      return type;
    }
  }
  public Entity Entity {
    get {
      return entity;
    }
  }

  public object[] GetStateData() {
    return stateData;
  }
  public void SetStateData(object[] data) {
    stateData = data;
  }

  /// <summary>
  /// The reference is cleared before deactivating, so a second Stop, even one raised from inside
  /// DeactivateObject, does not deactivate twice.
  /// </summary>
  public void Stop(bool cancel) {
    isStopped = true;
    StatusObject stats = status;
    status = null;
    if(stats != null) stats.DeactivateObject(this, cancel);
  }

  public bool Update(float dt) {
    // Checking isStopped first keeps a stopped status away from the cleared reference; true means
    // the status has now ended.
    if(isStopped || status.UpdateObject(this, dt)) {
      Stop(false);
      return true;
    }
    return false;
  }

  public void RefreshGfx() {
    status.RefreshGfx(this);
  }

  public void SaveState(IDataSaver saver) {
    status.SaveState(saver, this);
  }
  public void ReadState(IDataSaver saver) {
    status.ReadState(saver, this);
  }
}
