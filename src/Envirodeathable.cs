/*
 * Decides whether an environmental death request reaches its handler. Cancellation is tracked in
 * two ways: a per-mode counter, and a list of full cancellers. With the counter, several callers
 * can block the same mode, and it stays blocked until each one releases. Full cancellers block
 * every mode. SendDeath checks both before forwarding to the capabilities object bound by
 * MakeDeathable, CancelTag pairs each registration with its release, and disabling the component
 * drops every canceller.
 */
using UnityEngine;
using System.Collections.Generic;

public class Envirodeathable : MonoBehaviour 
{
    /// <summary>
    /// Handle returned by PushCanceller: a null or empty tag registers a full canceller, and any
    /// other tag increments that mode's counter.
    /// </summary>
    public class CancelTag
    {
        Envirodeathable owner;
        string tag;

        public CancelTag(Envirodeathable owner, string tag)
        {
            this.owner = owner;
            this.tag = tag;

            if (string.IsNullOrEmpty(tag))
            {
                owner.AddFullCanceller(this);
            }
            else
            {
                owner.AddCanceller(tag);
            }
        }

        /// <summary>
        /// The owner is cleared before releasing, so a second Stop does nothing and cannot release
        /// twice.
        /// </summary>
        public void Stop()
        {
            Envirodeathable o = owner;
            owner = null;

            if (o != null)
            {
                if (string.IsNullOrEmpty(tag))
                {
                    o.RemoveFullCanceller(this);
                }
                else
                {
                    o.RemoveCanceller(tag);
                }
            }
        }
    }

    public struct DeathData
    {
        public string mode;
    }

    /// <summary>
    /// Active canceller count per death mode; a mode is present only while its count is at least
    /// one.
    /// </summary>
    Dictionary<string, int> cancellers = new Dictionary<string, int>();
    List<object> fullCancellers = new List<object>();

    IEnvirodeathable GetCaps
    {
        get;
        set;
    }

    /// <summary>
    /// Existing CancelTags keep their owner after this, and a later Stop on one finds nothing to
    /// remove.
    /// </summary>
    private void OnDisable()
    {
        cancellers.Clear();
        fullCancellers.Clear();
    }

    private void AddFullCanceller(object o)
    {
        fullCancellers.Add(o);
    }

    private void RemoveFullCanceller(object o)
    {
        fullCancellers.Remove(o);
    }

    public bool IsCancelled(DeathData data)
    {
        if (fullCancellers.Count > 0) return true;
        return cancellers.ContainsKey(data.mode);
    }

    public void AddCanceller(string mode)
    {
        int c;
        if (!cancellers.TryGetValue(mode, out c))
        {
            c = 0;
        }
        cancellers[mode] = c + 1;
    }

    /// <summary>
    /// Unknown modes are ignored, and a count of one removes the key. Example: two AddCanceller
    /// calls for one mode give 2; the first remove leaves 1 and the second deletes the entry.
    /// </summary>
    public void RemoveCanceller(string mode)
    {
        int c;
        if (!cancellers.TryGetValue(mode, out c))
        {
            return;
        }
        if (c <= 1)
        {
            cancellers.Remove(mode);
        }
        else
        {
            cancellers[mode] = c - 1;
        }
    }

    /// <summary>
    /// Returns false when cancelled or when no capabilities are bound; otherwise returns the
    /// handler's answer.
    /// </summary>
    public bool SendDeath(DeathData data)
    {
        if (IsCancelled(data)) return false;
        if (GetCaps != null)
        {
            return GetCaps.HandleDeath(data);
        }
        return false;
    }

    public CancelTag PushCanceller(string tag = null)
    {
        return new CancelTag(this, tag);
    }

    /// <summary>
    /// Adds a new Envirodeathable to obj on every call, even if one is already attached, and binds
    /// the given capabilities to it.
    /// </summary>
    public static Envirodeathable MakeDeathable(GameObject obj, IEnvirodeathable capabilities)
    {
        Envirodeathable de = null;
        if (de == null)
        {
            de = obj.AddComponent<Envirodeathable>();
        }
        de.GetCaps = capabilities;
        return de;
    }
}
