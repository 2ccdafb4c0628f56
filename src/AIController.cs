/*
 * Runs entities through AIState instances and keeps one StateData record per entity, holding its
 * current state instance and its accumulated data. Each update steps every state. A finished state
 * is replaced by the state it names next, or else by the main selector's choice, falling back to
 * the first AIState found in Awake. Records whose entity is gone, inactive or dead are dropped,
 * and their canceller is stopped. Optional onStart and onHit actions seed an entity's data and can
 * redirect its state when it takes damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Ittle 2/NPC/AI Controller")]
public class AIController : ControllerBase, IUpdatable {
    /// <summary>
    /// The constructor hooks Died to the death event. DoSwitch also calls Died directly when no
    /// state starts, and Died unsubscribes either way.
    /// </summary>
    public class StateData {
        public Entity entity;
        public AIState.StateInstance topState;
        public AIState.StateData stateData;
        public bool dead;

        public StateData(Entity entity, AIState.StateInstance state, AIState.StateData data) {
            this.entity = entity;
            topState = state;
            stateData = data;
            entity.LocalEvents.DeathListener += Died;
        }

        public void Died(Entity ent) {
            dead = true;
            entity.LocalEvents.DeathListener -= Died;
        }
    }

    [SerializeField]
    private UpdatableLayer _updateLayer;

    [SerializeField]
    private Entity _entity;

    [SerializeField]
    private Entity[] _moreEntities;

    /// <summary>
    /// Debug only.
    /// </summary>
    [SerializeField]
    private Entity _debugAddEntity;
    [SerializeField]
    private Entity _debugReleaseEntity;

    [SerializeField]
    private AIComponent _mainSelector;

    [SerializeField]
    private AIAction _onStart;
    [SerializeField]
    private AIAction _onHit;

    private List<StateData> entityStates = new List<StateData>();
    private List<AIState> states = new List<AIState>();

    /// <summary>
    /// Walks backwards so that RemoveAt and in-place replacement leave the unvisited entries where
    /// they are.
    /// </summary>
    void IUpdatable.UpdateObject() {
        for (int i = entityStates.Count - 1; i >= 0; i--) {
            StateData state = entityStates[i];

            // A record is dropped, and its state's canceller stopped, when the entity is null, has
            // been flagged dead by its death event or a failed switch, or reports InactiveOrDead.
            if (state.entity == null || state.dead || state.entity.InactiveOrDead) {
                if (state.topState.canceller != null) {
                    state.topState.canceller.Stop();
                }
                entityStates.RemoveAt(i);
                continue;
            }

            // Update returning false means the current state has finished; missing next-state data
            // is replaced by StateData.Dummy before switching.
            if (!state.topState.Update()) {
                AIState.StateData next = state.topState.GetNextStateData() ?? AIState.StateData.Dummy;
                AIState ns = state.topState.GetNextState();

                //update
                if (ns != null) {
                    //switch
                    var newData = DoSwitch(ns, state, next);

                    // Null means the new state did not start. The record is already marked dead,
                    // so the next update removes it.
                    if (newData != null) {
                        entityStates[i] = newData;
                    }
                } else {
                    //try and find a new state or just die
                    var selected = DoSelectNew(state, next);

                    if (selected != null) {
                        entityStates[i] = selected;
                    }
                }
            }
        }

        // Inspector-set debug fields are taken and cleared on the same update, so each assignment
        // controls or releases its entity once.
        if (_debugAddEntity != null) {
            var e = _debugAddEntity;
            _debugAddEntity = null;

            ControlEntity(e);
        }

        if (_debugReleaseEntity != null) {
            var e = _debugReleaseEntity;
            _debugReleaseEntity = null;

            ReleaseEntity(e);
        }
    }

    protected override UpdatableLayer GetUpdatableLayer() {
        return _updateLayer;
    }

    /// <summary>
    /// The first AIState found here is the fallback when selection fails, so at least one must
    /// exist.
    /// </summary>
    void Awake() {
        if (_entity == null) {
            _entity = GetComponent<Entity>();
        }

        states = new List<AIState>(GetComponentsInChildren<AIState>());

        for (int i = states.Count - 1; i >= 0; i--) {
            states[i].Enable(this);
        }
    }

    void Start() {
        if (_entity != null) {
            ControlEntity(_entity);
        }

        if (_moreEntities != null) {
            for (int i = 0; i < _moreEntities.Length; i++) {
                ControlEntity(_moreEntities[i]);
            }
        }
    }

    /// <summary>
    /// The result of onStart becomes the starting data; if onStart throws, the error is logged and
    /// the dummy data is kept. The hit handler is added only when onHit exists, which matches its
    /// removal in ReleaseEntity.
    /// </summary>
    public override void ControlEntity(Entity entity) {
        entity.Activate();

        AIState.StateData dat = AIState.StateData.Dummy;

        if (_onStart != null) {
            try {
                dat = AIAction.ExecuteAction(_onStart, entity, this, dat);
            } catch (Exception e) {
                Debug.LogError("Error in controller " + name + ".onStart: " + e.Message + "\n" + e.StackTrace);
            }
        }

        if (_onHit != null) {
            entity.LocalEvents.DamageListener += EntityGotHit;
        }

        SelectNewState(entity, dat);
    }

    /// <summary>
    /// Stops the state and its canceller, detaches the hit handler and forgets the record; entities
    /// without a record are ignored.
    /// </summary>
    public override void ReleaseEntity(Entity entity) {
        StateData data = StateForEntity(entity);

        if (data != null) {
            if (data.topState != null) {
                data.topState.Stop(null, true);
                if (data.topState.canceller != null) {
                    data.topState.canceller.Stop();
                }
            }
            if (_onHit != null) {
                entity.LocalEvents.DamageListener -= EntityGotHit;
            }

            entityStates.Remove(data);
        }
    }

    public override bool HasEntity(Entity ent) {
        return StateForEntity(ent) != null;
    }

    public void SelectNewState(Entity forEntity, AIState.StateData data) {
        if (_mainSelector != null) {
            AIState state = AIStateSelector.SelectStateComponent(_mainSelector, forEntity);

            if (state != null) {
                SwitchToState(state, forEntity, data);
                return;
            }
        }

        Debug.LogWarning(name + " main state selector failed, falling back to state 0");

        SwitchToState(states[0], forEntity, data);
    }

    StateData DoSelectNew(StateData oldState, AIState.StateData data) {
        AIState state = null;

        if (_mainSelector != null) {
            state = AIStateSelector.SelectStateComponent(_mainSelector, oldState.entity);
        }

        if (state == null) {
            Debug.LogWarning(name + " main state selector failed, falling back to state 0");

            state = states[0];
        }

        return DoSwitch(state, oldState, data);
    }

    /// <summary>
    /// Stops the old instance and merges the incoming data into the record before StartState, so
    /// the new state can read it. The data is passed by ref, so the state may change it.
    /// </summary>
    StateData DoSwitch(AIState next, StateData oldState, AIState.StateData data) {
        AIState.StateInstance lastState = oldState.topState;

        AIState last = null;

        if (lastState != null) {
            last = lastState.state;
            lastState.Stop(next, true);
        }

        //combine then start
        oldState.stateData = AIState.StateData.Combine(oldState.stateData, data);

        AIState.StateInstance nextSt;

        nextSt = next.StartState(oldState.entity, last, oldState.topState, ref oldState.stateData);

        // The old canceller ends with its state unless the new state kept it.
        if (lastState != null && lastState.canceller != null && (nextSt == null || nextSt.canceller != lastState.canceller)) {
            lastState.canceller.Stop();
        }

        // A state that declines to start ends the record: the record is marked dead and null is
        // returned, so callers neither store nor add it.
        if (nextSt == null) {
            oldState.Died(oldState.entity);
            return null;
        }

        oldState.topState = nextSt;

        return oldState;
    }

    /// <summary>
    /// An existing record is changed in place, so DoSwitch's result is not stored; a new record is
    /// added only if its state started.
    /// </summary>
    public void SwitchToState(AIState state, Entity forEntity, AIState.StateData data) {
        StateData sd = StateForEntity(forEntity);

        if (sd != null) {
            DoSwitch(state, sd, data);
        } else {
            StateData newSd = DoSwitch(state, new StateData(forEntity, null, AIState.StateData.Dummy), data);

            if (newSd != null) {
                entityStates.Add(newSd);
            }
        }
    }

    private StateData StateForEntity(Entity entity) {
        for (int i = entityStates.Count - 1; i >= 0; i--) {
            if (entityStates[i].entity == entity) {
                return entityStates[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Passes the hit data under the key hitData, merged with the entity's data, to onHit, then
    /// removes that key from callData before the final combine. If the result names a next state,
    /// that name is cleared and the entity switches with the result as its data; otherwise the
    /// result is folded into the stored data.
    /// </summary>
    private void EntityGotHit(Entity ent, HitData hitData) {
        StateData sd = StateForEntity(ent);
        if (sd != null && !sd.dead) {
            AIState.StateData callData = new AIState.StateData("hitData", hitData);

            AIState.StateData usethis = AIAction.ExecuteAction(_onHit, ent, this, AIState.StateData.Combine(callData, sd.stateData));

            //if we kept the hit data, remove it just cause!
            callData.RemoveData("hitData");

            usethis = AIState.StateData.FinalCombine(usethis, callData);

            if (usethis.NextState != null) {
                AIState nextState = usethis.NextState;
                usethis.ClearNextState();
                SwitchToState(nextState, ent, usethis);
            } else {
                sd.stateData = AIState.StateData.FinalCombine(sd.stateData, usethis);
            }
        }
    }
}
