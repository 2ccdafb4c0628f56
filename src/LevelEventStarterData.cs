/*
 * Asset holding a serialized list of level events, returned as the stored array itself.
 */
using UnityEngine;

[PersistentScriptableObject]
public class LevelEventStarterData : ScriptableObject
{
    [SerializeField]
    private LevelEvent[] _events;

    public LevelEvent[] GetEvents()
    {
        return _events;
    }
}
