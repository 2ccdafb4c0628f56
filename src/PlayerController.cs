using System;
using UnityEngine;

/// <summary>
/// Drives the player's entity from the mapped input: the move direction makes it walk and face
/// that way, and each button starts its action (as an attack or a plain action) when pressed and
/// releases it when let go.
/// </summary>
public class PlayerController : ControllerBase, IUpdatable {
    [Serializable]
    public class ButtonAction {
        public InputButton button;
        public string actionName;
        public bool isAttack;
    }

    [SerializeField]
    private MappedInput _input;
    [SerializeField]
    private ButtonAction[] _actions;
    [SerializeField]
    private UpdatableLayer _updateLayer;

    private Entity entity;

    protected override UpdatableLayer GetUpdatableLayer() {
        return _updateLayer;
    }

    public override void ControlEntity(Entity ent) {
        entity = ent;
        ent.Activate();
    }

    public override void ReleaseEntity(Entity ent) {
        if (entity == ent) {
            ent.StopMoving();
            entity = null;
        }
    }

    public override bool HasEntity(Entity ent) {
        return ent != null && entity == ent;
    }

    /// <summary>
    /// The button that starts the named action; null when none does.
    /// </summary>
    public InputButton GetActionButton(string actionName) {
        if (_actions != null) {
            for (int i = 0; i < _actions.Length; ++i) {
                if (_actions[i].actionName == actionName) {
                    return _actions[i].button;
                }
            }
        }
        return null;
    }

    void IUpdatable.UpdateObject() {
        if (entity == null || entity.InactiveOrDead || _input == null) {
            return;
        }
        Vector2 input = _input.GetMoveDir();
        Vector3 dir = new Vector3(input.x, 0, input.y);
        entity.SetMoveDirection(dir, true);

        if (_actions == null) {
            return;
        }
        for (int i = 0; i < _actions.Length; ++i) {
            ButtonAction a = _actions[i];
            if (_input.IsDown(a.button)) {
                EntityAction.ActionData data = new EntityAction.ActionData();
                data.dir = dir;
                if (a.isAttack) {
                    entity.Attack(a.actionName, data);
                } else {
                    entity.DoAction(a.actionName, data);
                }
            } else if (_input.IsUp(a.button)) {
                EntityAction current = entity.CurrentAction;
                if (current != null && current == entity.GetAction(a.actionName)) {
                    current.Release();
                }
            }
        }
    }
}
