/*
 * Asset describing one piece of equipment: a tag, plus status data that is applied to an entity as
 * a Status.
 */
using UnityEngine;

[PersistentScriptableObject]
public class EquipType : ScriptableObject
{
    [SerializeField]
    private string _tag;
    [SerializeField]
    private StatusObject _data;

    /// <summary>
    /// A single StatusType, created on first use and shared by every EquipType, so all equipment
    /// statuses carry this same type.
    /// </summary>
    private static StatusType savedDummy;
    private static StatusType DummyStatus
    {
        get
        {
            if (savedDummy == null)
            {
                savedDummy = ScriptableObject.CreateInstance<StatusType>();
                savedDummy.name = "Equipped Status";
            }
            return savedDummy;
        }
    }

    public string EquipTag { get { return _tag; } }

    /// <summary>
    /// Creates a new Status on every call for toEnt, from this asset's data and the shared type.
    /// </summary>
    public Status Apply(Entity toEnt)
    {
        return new Status(toEnt, _data, DummyStatus);
    }
}
