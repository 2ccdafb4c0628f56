/*
 * Asset wrapper that exposes one serialized AttackAction.Data record through a read-only property.
 */
using UnityEngine;

[PersistentScriptableObject]
public class AttackActionData : ScriptableObject
{
    [SerializeField]
    private AttackAction.Data _data;

    public AttackAction.Data Data { get { return _data; } }
}
