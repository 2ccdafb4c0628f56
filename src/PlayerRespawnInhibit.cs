/*
 * Counts outstanding requests to hold off player respawn. InhibitRespawn creates the shared system
 * object on first use and hands out a tag, and IsInhibited stays true until every tag handed out
 * has been freed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerRespawnInhibit : MonoBehaviour {

    public class InhibitTag
    {
        private PlayerRespawnInhibit owner;
        public InhibitTag(PlayerRespawnInhibit owner)
        {
            this.owner = owner;
        }

        public bool IsValid()
        {
            return owner != null;
        }

        public void Free()
        {
            PlayerRespawnInhibit O = owner;
            // Clearing owner first makes a second Free do nothing and makes IsValid return false;
            // a destroyed owner also compares equal to null, so FreeTag is skipped.
            owner = null;

            if (O != null)
            {
                O.FreeTag(this);
            }
        }
    }

    private static PlayerRespawnInhibit instance;

    private List<InhibitTag> allTags = new List<InhibitTag>();

    private void FreeTag(InhibitTag tag)
    {
        allTags.Remove(tag);
    }

    private InhibitTag PushTag()
    {
        InhibitTag result = new InhibitTag(this);
        allTags.Add(result);

        return result;
    }

    public static InhibitTag InhibitRespawn()
    {
        if (instance == null)
        {
            instance = SystemRoot.FindOrMakeSystemObject<PlayerRespawnInhibit>("RespawnInhibit", true);
        }

        return instance.PushTag();
    }

    public static bool IsInhibited
    {
        get
        {
            // Reading this never creates the system object; with none in place nothing is
            // inhibited.
            if (instance == null)
            {
                return false;
            }

            return instance.allTags.Count > 0;
        }
    }
}
