/*
 * Status components that change an entity while the status is active. Three of them register with
 * the entity's LocalMods on activation and unregister on deactivation, so their effect lasts as
 * long as the status: blocking named actions, modifying outgoing attack damage, and blocking
 * attack types. DropHandlerStatus instead joins the entity's EntityDropHandler to cancel, force or
 * swap drops.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/Status/Prevent action status")]
public class ActionPreventStatus : StatusComponent, EntityDataModifier.IModifier,
  EntityDataModifier.IActionPrevent {
  [SerializeField]
  private List<string> _actionsToPrevent;

  bool EntityDataModifier.IActionPrevent.CheckPrevent(string actionName) {
    // A null list blocks nothing, and names must match exactly.
    return (_actionsToPrevent != null && _actionsToPrevent.Contains(actionName));
  }

  protected override void DoActivate(Status data, object state) {
    data.Entity.LocalMods.RegisterModifier(this);
  }
  protected override void DoDeactivate(Status data, bool cancel, object state) {
    data.Entity.LocalMods.UnregisterModifier(this);
  }
}

[AddComponentMenu("Ittle 2/Status/Modify attack status")]
public class AttackModifyingStatus : StatusComponent, EntityDataModifier.IModifier,
  EntityDataModifier.IAttackModifier {
  [SerializeField]
  private HitData.BaseDamage _addDamage;
  [SerializeField]
  private bool _useMultiplier;
  [SerializeField]
  private float _dmgMultiplier = 1F;
  [SerializeField]
  private float _dmgAdd, _dmgAddMin;
  [SerializeField]
  private bool _useDmgAdd;
  [SerializeField]
  private string _attackSrcTag;

  void EntityDataModifier.IAttackModifier.Modify(ref HitData data) {
    // With a tag set, only hits whose SrcTag equals it are changed; an empty tag affects every
    // hit.
    if(!string.IsNullOrEmpty(_attackSrcTag) && data.SrcTag != _attackSrcTag) return;

    // The order is combine, multiply (rounded up), then add: Fire 3 with added Fire 2 gives 5,
    // ×1.5 gives 7.5 → 8, and +(-10) with min 1 gives 1.
    if(!_addDamage.IsEmpty) {
      data.Combine(_addDamage);
    }
    if(_useMultiplier) {
      data.MultiplyDamage(_dmgMultiplier);
    }
    if(_useDmgAdd) {
      data.AddDamage(_dmgAdd, _dmgAddMin);
    }
  }

  protected override void DoActivate(Status data, object state) {
    data.Entity.LocalMods.RegisterModifier(this);
  }
  protected override void DoDeactivate(Status data, bool cancel, object state) {
    data.Entity.LocalMods.UnregisterModifier(this);
  }
}

[AddComponentMenu("Ittle 2/Status/Prevent attack status")]
public class AttackPreventStatus : StatusComponent, EntityDataModifier.IModifier,
  EntityDataModifier.IAttackPrevent {
  [SerializeField]
  private List<string> _attackTypeNames;

  bool EntityDataModifier.IAttackPrevent.CheckPrevent(Attack attack) {
    // Compares against the attack's type string, and a null list blocks nothing.
    return (_attackTypeNames != null && _attackTypeNames.Contains(attack.GetAttackTypeString()));
  }

  protected override void DoActivate(Status data, object state) {
    data.Entity.LocalMods.RegisterModifier(this);
  }
  protected override void DoDeactivate(Status data, bool cancel, object state) {
    data.Entity.LocalMods.UnregisterModifier(this);
  }
}

[AddComponentMenu("Ittle 2/Status/Affect DropHandler status")]
public class DropHandlerStatus : StatusComponent, EntityDropHandler.IDropTransformer {
  /// <summary>
  /// Per-status state from DoMakeData that remembers which drop handler was joined, so Deactivate
  /// removes this component from that same handler.
  /// </summary>
  private class State {
    public EntityDropHandler dropHandler;
  }
  [System.Serializable]
  public class TransformData {
    public ItemBase item;
    public ItemBase turnInto;
  }

  [SerializeField]
  private int _handlerPrio;
  [SerializeField]
  private bool _cancelDrops, _forceDrop;
  [SerializeField]
  private TransformData[] _itemTransformation;

  int EntityDropHandler.IDropTransformer.Priority {
    get {
      return _handlerPrio;
    }
  }
  bool EntityDropHandler.IDropTransformer.CancelDrop(EntityDropHandler handler, EntityDroppable droppable) {
    return _cancelDrops;
  }
  bool EntityDropHandler.IDropTransformer.ForceDrop(EntityDropHandler handler, EntityDroppable droppable) {
    return _forceDrop;
  }
  ItemBase EntityDropHandler.IDropTransformer.Transform(ItemBase item, EntityDropHandler handler, EntityDroppable droppable) {
    // The first entry whose item equals the given one decides the result; with no match the item
    // passes through unchanged.
    if(_itemTransformation != null && _itemTransformation.Length > 0) {
      for(int i = 0; i < _itemTransformation.Length; ++i) {
        if(_itemTransformation[i].item == item) {
          return _itemTransformation[i].turnInto;
        }
      }
    }
    return item;
  }

  protected override object DoMakeData() {
    return new State();
  }
  protected override void DoActivate(Status data, object state) {
    var s = (State)state;
    s.dropHandler = data.Entity.GetEntityComponent<EntityDropHandler>();
    // An entity without a drop handler gets nothing registered, and Deactivate then does nothing.
    if(s.dropHandler != null) s.dropHandler.AddDropTransformer(this);
  }
  protected override void DoDeactivate(Status data, bool cancel, object state) {
    var s = (State)state;
    if(s.dropHandler != null) s.dropHandler.RemoveDropTransformer(this);
  }
}
