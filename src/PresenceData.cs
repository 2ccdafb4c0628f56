/*
 * Turns a presence id into display text, tag id and parameter, and holds the base id shown when no
 * tag is pushed.
 */
using UnityEngine;

    [PersistentScriptableObject]
    public class PresenceData : ScriptableObject {
        [SerializeField] TextLoader _texts;
        [SerializeField] PresenceId _baseId;

        public string GetRealTagString(PresenceId id) {
            if(id == null) return string.Empty;
            if(_texts != null) {
                string param = GetRealTagParam(id);
                // The parameter is passed under the key "param" only when non-empty.
                var dict = string.IsNullOrEmpty(param)? null : new System.Collections.Generic.Dictionary<string, string>() { {"param", param} };
                // The text loader's string lookup uses StringId; without a loader the raw StringId
                // is returned.
                return _texts.GetStrings().GetString(id.StringId, dict);
            } else return id.StringId;
        }

        public string GetRealTagId(PresenceId id) {
            if(id == null) return string.Empty;
            return id.TagId;
        }

        public string GetRealTagParam(PresenceId id) {
            if(id == null) return string.Empty;
            // With LevelParam set, the current level name replaces the stored parameter.
            if(id.LevelParam) return Application.loadedLevelName;
            return id.Param;
        }

		public PresenceId BaseId { get { return _baseId; } }
    }
