/// <summary>
/// The events of one entity: its death, the hits it takes, its state variables being set and the
/// items it picks up.
/// </summary>
public class EntityEventsOwner {
    public delegate void OnDeathFunc(Entity ent);
    public delegate void OnDetailedDeathFunc(Entity ent, Killable.DetailedDeathData data);
    public delegate void OnDamageFunc(Entity ent, HitData data);
    public delegate void OnVarSetFunc(Entity ent, string name, int value);
    public delegate void OnItemGetFunc(Entity ent, Item item);

    public event OnDeathFunc DeathListener;
    public event OnDetailedDeathFunc DetailedDeathListener;
    public event OnDamageFunc DamageListener;
    public event OnVarSetFunc VarSetListener;
    public event OnItemGetFunc ItemGetListener;

    /// <summary>
    /// What came with a room change, for listeners that need more than the two rooms.
    /// </summary>
    public class RoomEventData {
    }

    public delegate void OnRoomChangeFunc(Entity ent, LevelRoom to, LevelRoom from, RoomEventData data);

    public event OnRoomChangeFunc RoomChangeListener;

    public void SendDeath(Entity ent) {
        if (DeathListener != null) {
            DeathListener(ent);
        }
    }

    public void SendDetailedDeath(Entity ent, Killable.DetailedDeathData data) {
        if (DetailedDeathListener != null) {
            DetailedDeathListener(ent, data);
        }
    }

    public void SendDamaged(Entity ent, HitData data) {
        if (DamageListener != null) {
            DamageListener(ent, data);
        }
    }

    public void SendVarSet(Entity ent, string name, int value) {
        if (VarSetListener != null) {
            VarSetListener(ent, name, value);
        }
    }

    public void SendItemGet(Entity ent, Item item) {
        if (ItemGetListener != null) {
            ItemGetListener(ent, item);
        }
    }

    public void SendRoomChange(Entity ent, LevelRoom to, LevelRoom from, RoomEventData data) {
        if (RoomChangeListener != null) {
            RoomChangeListener(ent, to, from, data);
        }
    }
}
