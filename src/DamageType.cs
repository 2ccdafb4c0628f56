/*
 * Asset holding the status types this damage kind causes, returned as the stored array itself.
 */
using UnityEngine;

[PersistentScriptableObject]
public class DamageType : ScriptableObject
{
    [SerializeField]
    private StatusType[] _causeStatuses;

    public StatusType[] GetStatuses()
    {
        return _causeStatuses;
    }
}
