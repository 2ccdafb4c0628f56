/*
 * Keeps a static list of enabled tag components in enable order, so GetTopTag returns the
 * latest-enabled one whose tag string matches, or null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmallLightTag : MonoBehaviour {
    [SerializeField]
    private string _tag = "main";
    [SerializeField]
    private Color _color = Color.white;

    public Color Color { get { return _color; } }

    void OnEnable() {
        // The Contains check keeps a component from being listed twice.
        if (!allTags.Contains(this)) {
            allTags.Add(this);
        }
    }

    void OnDisable() {
        allTags.Remove(this);
    }

    public static SmallLightTag GetTopTag(string tag) {
        for (int i = allTags.Count - 1; i >= 0; i--) {
            if (allTags[i]._tag == tag) {
                return allTags[i];
            }
        }

        return null;
    }

    private static List<SmallLightTag> allTags = new List<SmallLightTag>();
}
