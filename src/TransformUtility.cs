/*
 * Hierarchy and scene lookups: climbing parents for a component, finding scene objects and cameras
 * by exact name, and searching below a root by exact name or by a wildcard pattern. Pattern
 * searches build slash-separated paths from the root's children down and test them with an
 * unanchored regex. SetParent reparents and can keep the old local position, rotation and scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

public static class TransformUtility
{
    /// <summary>
    /// Checks root itself first, then each parent upward; returns null when none has T.
    /// </summary>
    public static T FindInParents<T>(this Transform root) where T : UnityEngine.Component
    {
        while (root != null)
        {
            var component = root.GetComponent<T>();

            if (component != null)
            {
                return component;
            }

            root = root.parent;
        }

        return null;
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects by default. The first exact name match in its
    /// order wins, and a null or empty name returns null.
    /// </summary>
    public static T GetByName<T>(string name) where T : Component
    {
        if (!string.IsNullOrEmpty(name))
        {
            //could be slow with many objects in scene
            var found = Object.FindObjectsOfType<T>();

            for (int i = 0; i < found.Length; i++)
            {
                if (found[i].name == name)
                {
                    return found[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Camera.allCameras holds enabled cameras. The scan runs from the end, so among duplicate
    /// names the last one listed is returned.
    /// </summary>
    public static Camera GetCameraByName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            var found = Camera.allCameras;

            //with this way, we can grab
            //editor cameras and use the
            //same lookups. (i.e. SceneView)
            for (int i = found.Length - 1; i >= 0; i--)
            {
                if (found[i].name == name)
                {
                    return found[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first, taking the last child first and checking each node before its children. The
    /// root is matched on its own name, but it is left out of its children's paths. Example: root
    /// Level, child Walls, grandchild Wall1 are tested as "Level", "Walls", "Walls/Wall1". One
    /// builder is shared, and dir is captured as a string before recursing, so clearing the builder
    /// in a child call does not harm the parent. Because the match is unanchored, "Wall" already
    /// matches "Walls".
    /// </summary>
    private static Transform FindRegex(Transform root, Regex regex, bool first,
        string dir = "", 
        StringBuilder builder = null)
    {
        if (builder == null)
        {
            builder = new StringBuilder();
        }
        else
        {
            builder.Length = 0;
        }

        builder.Append(dir);
        builder.Append(root.name);

        if (regex.IsMatch(builder.ToString()))
        {
            return root;
        }

        if (!first)
        {
            builder.Append('/');
            dir = builder.ToString();
        }

        for (int i = root.childCount - 1; i >= 0; i--)
        {
            var found = FindRegex(root.GetChild(i), regex, false, dir, builder);

            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Same path rules and visiting order as FindRegex, but every match is collected, including
    /// root. A null result marks the top call.
    /// </summary>
    private static List<Transform> AppendRegex(Transform root, Regex regex, 
        List<Transform> result = null, string dir = "", StringBuilder builder = null)
    {
        if (builder == null)
        {
            builder = new StringBuilder();
        }
        else
        {
            builder.Length = 0;
        }

        bool first = false;

        if (result == null)
        {
            first = true;
            result = new List<Transform>();
        }

        builder.Append(dir);
        builder.Append(root.name);

        if (regex.IsMatch(builder.ToString()))
        {
            result.Add(root);
        }

        if (!first)
        {
            builder.Append("/");
            dir = builder.ToString();
        }

        for (int i = root.childCount - 1; i >= 0; i--)
        {
            AppendRegex(root.GetChild(i), regex, result, dir, builder);
        }

        return result;
    }

    /// <summary>
    /// Exact-name search that skips root itself. Each child is checked before its descendants, and
    /// the last child is searched first.
    /// </summary>
    public static Transform FindFirst(Transform root, string child)
    {
        for (int i = root.childCount - 1; i >= 0; i--)
        {
            var cChild = root.GetChild(i);

            if (cChild.name == child)
            {
                return cChild;
            }

            cChild = FindFirst(cChild, child);

            if (cChild != null)
            {
                return cChild;
            }
        }

        return null;
    }

    public static Transform Find(Transform root, string path)
    {
        path = path.Replace("*", ".*");
        var regex = new Regex(path);

        var found = FindRegex(root, regex, true);

        return found;
    }

    /// <summary>
    /// Same pattern rules as Find; returns a list, possibly empty, of every match.
    /// </summary>
    public static List<Transform> FindAll(Transform root, string path)
    {
        path = path.Replace("*", ".*");
        var regex = new Regex(path);

        var found = AppendRegex(root, regex);

        return found;
    }

    /// <summary>
    /// Setting parent keeps the world pose by changing the local values. With preserveLocal, the
    /// old local values are restored, so the object keeps its offset relative to the new parent
    /// instead.
    /// </summary>
    public static void SetParent(Transform transform, Transform newParent, bool preserveLocal)
    {
        var oldLocalPos = transform.localPosition;
        var oldLocalRot = transform.localRotation;
        var oldLocalScale = transform.localScale;

        transform.parent = newParent;

        if (preserveLocal)
        {
            transform.localPosition = oldLocalPos;
            transform.localRotation = oldLocalRot;
            transform.localScale = oldLocalScale;
        }
    }
}
