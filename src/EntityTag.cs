/*
 * Keeps a static list of enabled tags so an entity can be looked up by tag name; the tag name
 * falls back to the GameObject's name when _tagName is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class EntityTag : MonoBehaviour {
    private static List<EntityTag> allTags = new List<EntityTag>();

    [SerializeField]
    private string _tagName;
    [SerializeField]
    private Entity _entity;

    private Entity Entity {
        get {
            if(_entity == null) {
                // Falls back to an Entity on the same object.
                _entity = GetComponent<Entity>();
            }

            return _entity;
        }
    }

    private string TagName {
        get {
            if(string.IsNullOrEmpty(_tagName)) {
                return name;
            }
            else {
                return _tagName;
            }
        }
    }

    void OnEnable() {
        allTags.Add(this);
    }

    void OnDisable() {
        allTags.Remove(this);
    }

    /// <summary>
    /// A linear search in which the first match in enable order wins; it returns null when no
    /// enabled tag matches.
    /// </summary>
    public static Entity GetEntityByName(string name) {
        for(int i = 0; i < allTags.Count; ++i) {
            if(allTags[i].TagName == name) {
                return allTags[i].Entity;
            }
        }

        return null;
    }
}
