/*
 * Keeps a static registry of tagged room actions so they can be looked up by tag string. Each
 * instance adds itself in Awake and raises the static TagAdded event. GetActionsByTag first scans
 * the scene for instances that are not yet registered, then filters the registry by tag and by an
 * optional room.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomActionTag : MonoBehaviour
{
    public delegate void TagEvent(RoomAction action, string tagName);
    public static event TagEvent TagAdded;

    /// <summary>
    /// Shared by all instances; entries are removed in OnDestroy.
    /// </summary>
    static List<RoomActionTag> allTags = new List<RoomActionTag>();

    [SerializeField]
    RoomAction _action;
    [SerializeField]
    string _tag;

    RoomAction Action
    {
        get
        {
            // Falls back to a RoomAction on the same object when none is assigned, and caches it.
            if (_action == null)
                _action = GetComponent<RoomAction>();

            return _action;
        }
    }

    void Awake()
    {
        if (Action != null && !allTags.Contains(this))
        {
            allTags.Add(this);

            if (TagAdded != null)
                TagAdded(_action, _tag);
        }
    }

    void OnDestroy()
    {
        allTags.Remove(this);
    }

    public static List<RoomAction> GetActionsByTag(string tag, LevelRoom inRoom)
    {
        RoomActionTag[] tags = GameObject.FindObjectsOfType<RoomActionTag>();

        // Register tags that have not registered themselves in Awake
        for (int i = tags.Length - 1; i >= 0; --i)
        {
            RoomActionTag tagObj = tags[i];

            if (tagObj.Action != null && !allTags.Contains(tagObj))
            {
                // A null slot is reused before the list grows.
                int index = allTags.IndexOf(null);
                if (index != -1)
                    allTags[index] = tagObj;
                else allTags.Add(tagObj);
            }
        }

        // Stays null when no tag matches, so callers get null rather than an empty list. A tag
        // that matches only actions in other rooms yields an empty list.
        List<RoomAction> actions = null;
        for (int i = 0; i < allTags.Count; ++i)
        {
            RoomActionTag act = allTags[i];

            if (act != null && allTags[i]._tag == tag)
            {
                if (actions == null)
                    actions = new List<RoomAction>();

                RoomAction act1 = allTags[i].Action;
                if (act1 != null)
                {
                    // A null room accepts actions in any room.
                    if (inRoom == null || act1.Room == inRoom)
                        actions.Add(act1);
                }
            }
        }

        return actions;
    }
}
