/*
 * Asset describing one presence state; empty string and tag ids fall back to the asset's name, and
 * the parameter can come from the loaded level instead.
 */
using UnityEngine;

    [PersistentScriptableObject]
    public class PresenceId : ScriptableObject {
        [SerializeField] string _stringId;
        [SerializeField] string _tagId;
        [SerializeField] string _param;
        [SerializeField] bool _levelParam;

        public string StringId { get { return string.IsNullOrEmpty(_stringId)? name : _stringId; } }
        public string TagId { get { return string.IsNullOrEmpty(_tagId)? name : _tagId; } }
        public string Param { get { return _param; } }
        public bool LevelParam { get { return _levelParam; } }
    }
