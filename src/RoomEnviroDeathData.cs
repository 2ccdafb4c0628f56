/*
 * Asset listing per-mode settings for an environmental death, looked up by mode name: transform
 * animation, action, local event, and start and end effects.
 */
using UnityEngine;

[PersistentScriptableObject]
public class RoomEnviroDeathData : ScriptableObject
{
    [System.Serializable]
    public class Data
    {
        public string mode;
        public TransformUpdater transformer;
        public GameAction action;
        public string localEvent;
        public BaseQuickEffect startEffect;
        public BaseQuickEffect endEffect;
    }

    [SerializeField]
    Data[] _modes;

    public Data GetDataForMode(string mode)
    {
        // The scan runs from the end, so with duplicate mode names the last entry wins; no match
        // returns null.
        for (int i = _modes.Length - 1; i >= 0; --i)
        {
            if (_modes[i].mode == mode)
                return _modes[i];
        }

        return null;
    }
}
