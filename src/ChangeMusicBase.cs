/*
 * Keeps a static registry of enabled base-music components and answers which of them sets the base
 * song. Components join on enable and leave on disable, so only active ones compete. The winner is
 * the one with the highest base priority, and its song, fade and priority are handed out.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeMusicBase : MonoBehaviour
{
    private static List<ChangeMusicBase> currBases = new List<ChangeMusicBase>();

    [SerializeField]
    private int _basePrio;
    [SerializeField]
    private MusicSong _song;
    [SerializeField]
    private float _fadeTime = -1;
    [SerializeField]
    private int _priority;

    private float fadeTime
    {
        get { return _fadeTime < 0 ? ChangeMusicArea.DefaultFade : _fadeTime; }
    }

    private void OnEnable()
    {
        if (!currBases.Contains(this))
            currBases.Add(this);
    }

    private void OnDisable()
    {
        currBases.Remove(this);
    }

    /// <summary>
    /// A linear scan seeded with the first entry, so negative priorities still win. Ties keep the
    /// earlier-registered base, because only a strictly greater value replaces the current best.
    /// </summary>
    private static ChangeMusicBase GetCurrentTop()
    {
        ChangeMusicBase base2 = null;
        int best = 0;

        if (currBases.Count > 0)
        {
            base2 = currBases[0];
            best = currBases[0]._basePrio;
        }

        for (int i = 1; i < currBases.Count; i++)
        {
            int prio = currBases[i]._basePrio;
            if (prio > best)
            {
                best = prio;
                base2 = currBases[i];
            }
        }

        return base2;
    }

    /// <summary>
    /// When no base is enabled, this returns false with a null song and zeros.
    /// </summary>
    public static bool GetBaseMusic(out MusicSong song, out float fadeTime, out int prio)
    {
        ChangeMusicBase base2 = GetCurrentTop();

        if (base2 != null)
        {
            song = base2._song;
            fadeTime = base2.fadeTime;
            prio = base2._priority;
            return true;
        }

        song = null;
        fadeTime = 0;
        prio = 0;
        return false;
    }
}
