using UnityEngine;

/// <summary>
/// An item lying in the world. An entity touching it (through its trigger collider) picks it up:
/// its ItemComponents are applied to the entity, OnPickedUp is raised, the entity is told (its
/// ItemGetListener) and the item goes. OnDespawn is raised whenever it goes. Its ItemId gives the
/// message shown when it is picked up.
/// </summary>
public class Item : ItemBase, IBC_CollisionEventListener, IBC_TriggerEnterListener {
    public delegate void OnPickedUpFunc(Item item, Entity ent);
    public delegate void OnDespawnFunc(Item item);

    public event OnPickedUpFunc OnPickedUp;
    public event OnDespawnFunc OnDespawn;

    [SerializeField]
    private ItemId _itemId;

    private ItemComponent[] comps;
    private BC_Collider betterCollider;
    private bool active;

    private ItemComponent[] Comps {
        get {
            if (comps == null) {
                comps = GetComponentsInChildren<ItemComponent>(true);
                for (int i = 0; i < comps.Length; ++i) {
                    comps[i].Enable(this);
                }
            }
            return comps;
        }
    }

    protected override Item DoSelectItem(Entity forEnt, ItemBase prefab) {
        return this;
    }

    public ItemId ItemId {
        get { return _itemId; }
    }

    public void Activate() {
        gameObject.SetActive(true);
        active = true;
        ItemComponent[] c = Comps;
        for (int i = 0; i < c.Length; ++i) {
            c[i].Activate();
        }
    }

    /// <summary>
    /// Takes the item out of the world; does nothing if it is already out.
    /// </summary>
    public void Deactivate() {
        if (!active) {
            return;
        }
        active = false;
        ItemComponent[] c = Comps;
        for (int i = 0; i < c.Length; ++i) {
            c[i].Deactivate();
        }
        if (OnDespawn != null) {
            OnDespawn(this);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Gives the item to the entity.
    /// </summary>
    public void PickUp(Entity ent, bool fast) {
        if (!active) {
            return;
        }
        ItemComponent[] c = Comps;
        for (int i = 0; i < c.Length; ++i) {
            c[i].Apply(ent, fast);
        }
        if (OnPickedUp != null) {
            OnPickedUp(this, ent);
        }
        ent.LocalEvents.SendItemGet(ent, this);
        Deactivate();
    }

    void IBC_TriggerEnterListener.OnTriggerEnter(BC_TriggerData data) {
        Entity ent = data.collider.GetComponent<Entity>();
        if (ent != null && !ent.InactiveOrDead) {
            PickUp(ent, false);
        }
    }

    void OnEnable() {
        betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
    }

    void OnDisable() {
        PhysicsUtility.UnregisterColliderEvents(betterCollider, this);
    }
}
