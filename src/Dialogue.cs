/*
 * Holds a dialogue as a list of entries and steps through them. StartDialogue binds the display
 * objects and the text replacer and shows the first entry. Each later Proceed call lets the
 * display finish the current line before the next entry is shown. An entry's SendEvent goes out
 * when that entry is shown. QuickPlayDialogue instead fires only the events marked important,
 * without showing anything.
 */
using UnityEngine;
using System;

[PersistentScriptableObject]
public class Dialogue : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        [Serializable]
        public class AdditionalEntry
        {
            public string Tex;
            public float Anchor = -1f;
            public bool Highlight;
            public Vector3 Pos;
            public Vector3 Scale = Vector3.one;
            public float NameOffset = 0.75f;
        }
        /// <summary>
        /// Powers of two, so one byte can hold any mix of the four sides; 0 means no side is
        /// highlighted.
        /// </summary>
        public enum EHighlight : byte
        {
            Left		= 1,
            Right		= 2,
            LeftOther	= 4,
            RightOther	= 8
        }

        public string Left;
        public string Right;
        public string LeftOther;
        public string RightOther;

        public string Text;

        [BitMask(typeof(EHighlight))]
        [SerializeField]
        public EHighlight Highlight = 0;

        public string Name;

        public AdditionalEntry[] additionalEntries = null;

        public string SendEvent;
        public bool ImportantEvent;
    }

    [SerializeField]
    Entry[] _entries = null;

    DialogueObjects objects;
    IDialogReplacer replacer;

    int currentIndex;

    public void StartDialogue (DialogueObjects objects, IDialogReplacer replacer)
    {
        this.objects = objects;
        this.replacer = replacer;

        objects.Init();
        // Starting at -1 lets the Proceed call below move to entry 0.
        currentIndex = -1;

        if(_entries == null)
        {
            // A dialogue with no entries still shows one empty entry instead of ending at once.
            _entries = new Entry[] { new Entry() };
        }

        Proceed();
    }

    public void QuickPlayDialogue()
    {
        for(int i = 0; i < _entries.Length; i++)
        {
            Entry entry = _entries[i];
            // Only important events fire here, so skipping a dialogue still applies the events
            // that carry state.
            if(entry.ImportantEvent && !string.IsNullOrEmpty(entry.SendEvent))
            {
                GenericGameEvents.Instance.SendEvent(entry.SendEvent);
            }
        }
    }

    public bool IntroDone()
    {
        // False until StartDialogue has supplied the display objects.
        return objects != null && objects.FadeDone();
    }

    public bool Proceed ()
    {
        //last line not over?
        if(!objects.Proceed())
        {
            // Trace with 3 entries: StartDialogue shows index 0, the next two advances show 1 and
            // 2, and the third finds 3 >= 3 and returns false.
            currentIndex++;

            //end?
            if(currentIndex >= _entries.Length)
            {
                return false;
            }

            Entry current = _entries[currentIndex];
            Entry next = null;

            if(currentIndex + 1 < _entries.Length)
                next = _entries[currentIndex + 1];

            // The next entry is passed along too; it is null for the last entry.
            objects.Set(current, next, replacer);

            if(!string.IsNullOrEmpty(current.SendEvent))
            {
                GenericGameEvents.Instance.SendEvent(current.SendEvent);
            }
        }

        return true;
    }
}
