/*
 * Keeps a static registry of enabled tag components so other code can look up world positions and
 * facing by a configured name. Components join on enable and leave on disable; GetTagsByName
 * builds a new list, while UpdateTagList refills a caller's list in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class PosTag : MonoBehaviour {
    static List<PosTag> allTags = new List<PosTag>();
    [SerializeField] string _name;

    void OnEnable() {
        // The Contains check keeps a component from being listed twice.
        if(!allTags.Contains(this))
            allTags.Add(this);
    }
    void OnDisable() {
        allTags.Remove(this);
    }

    public Vector3 Pos { get { return transform.position; } }
    public Vector3 Dir { get { return transform.forward; } }

	public static List<PosTag> GetTagsByName(string name) {
		List<PosTag> result = new List<PosTag>();
        // Walking backward returns matches in reverse registration order.
        for (int i = allTags.Count - 1; i >= 0; i--)
        {
            if (allTags[i]._name == name)
            {
                result.Add(allTags[i]);
            }
        }
        return result;
    }

	public static List<PosTag> UpdateTagList(string name, List<PosTag> tags) {
        if (tags == null)
        {
            tags = new List<PosTag>();
        }
        int nextIndex = 0;
        for (int i = 0; i < allTags.Count; ++i)
        {
            var tag = allTags[i];
            if (tag._name == name)
            {
                // Existing slots are overwritten and new ones appended so the caller's list is
                // reused, e.g. three old entries and one match leave one entry after the trim
                // below.
                if (nextIndex >= tags.Count)
                {
                    tags.Add(tag);
                }
                else
                {
                    tags[nextIndex] = tag;
                }
                ++nextIndex;
            }
        }
        if (nextIndex < tags.Count)
        {
            tags.RemoveRange(nextIndex, tags.Count - nextIndex);
        }
        return tags;
    }
}
