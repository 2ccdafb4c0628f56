/*
 * Runs a dialogue under game pause, with button input and save-driven text and picture overrides.
 * TriggerDialogue either skips the dialogue, when the hideCutscenes setting is on, or picks the
 * overrides whose save variable matches. In the second case it starts DialoguePlayer, requests a
 * pause and registers the proceed buttons. The player calls back into this object for
 * replacements, and OnDialogueEnd undoes that setup and runs the caller's callback. The listener,
 * pause tag and callback are single fields, so one dialogue at a time owns them.
 */
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class DialogueController : ScriptableObject, IDialogReplacer
{
    public delegate void OnDoneFunc();

    [System.Serializable]
    public class ReplaceData
    {
        public string source;
        public string result;
    }

    [System.Serializable]
    public class ReplaceText
    {
        public string sourceName;
        public string[] randResult;
    }

    [System.Serializable]
    public class Replacement
    {
        public string varPath;
        public string varValue;

        public ReplaceData[] replacePics;
        public ReplaceText[] replaceTexts;

        public bool ReplacePic(string pic, out string res)
        {
            // Scans from the last entry down, so a later entry wins when several sources are
            // substrings of the picture name.
            for(int i = replacePics.Length - 1; i >= 0; i--)
            {
                if(pic.Contains(replacePics[i].source))
                {
                    res = replacePics[i].result;
                    return true;
                }
            }

            res = null;
            return false;
        }

        public bool ReplaceText(string name, out string res)
        {
            for(int i = replaceTexts.Length - 1; i >= 0; i--)
            {
                ReplaceText rep = replaceTexts[i];
                if(name.Contains(rep.sourceName))
                {
                    // The int overload of Random.Range excludes its maximum, so every element of
                    // randResult can be picked.
                    res = rep.randResult[Random.Range(0, rep.randResult.Length)];
                    return true;
                }
            }

            res = null;
            return false;
        }
    }

    [SerializeField]
    MappedInput _input = null;
    [SerializeField]
    InputButton[] _proceedButtons = null;

    [SerializeField]
    SaverOwner _saver = null;

    [SerializeField]
    Replacement[] _replaceOverrides = null;

    DialoguePlayer currentPlayer;
    ObjectUpdater.PauseTag pauseTag;
    MappedInput.ButtonEventListener buttonListener;
    OnDoneFunc onDone;

    List<Replacement> activeReplacements;

    #region IDialogReplacer implementation
    string IDialogReplacer.ReplacePicture (string src)
    {
        // With no active overrides, text and pictures pass through unchanged.
        if(activeReplacements == null)
            return src;

        // The list keeps _replaceOverrides order and is scanned backwards, so with overrides A, B
        // and C where A and C are active, C is checked first.
        for(int i = activeReplacements.Count - 1; i >= 0; i--)
        {
            Replacement r = activeReplacements[i];
            string res;
            if(r.ReplacePic(src, out res))
            {
                return res;
            }
        }

        return src;
    }
    string IDialogReplacer.ReplaceText (string src, string name)
    {
        if(activeReplacements == null)
            return src;

        for(int i = activeReplacements.Count - 1; i >= 0; i--)
        {
            Replacement r = activeReplacements[i];
            string res;
            // Matching uses the speaker name, not the text; the replacement takes the place of the
            // whole line.
            if(r.ReplaceText(name, out res))
            {
                return res;
            }
        }

        return src;
    }
    #endregion

    void ProceedDialogue(InputButton button)
    {
        // The pressed button is ignored; any registered proceed button advances, but only when the
        // player reports it is ready.
        if(currentPlayer != null && currentPlayer.ShouldProceed())
        {
            currentPlayer.Proceed();
        }
    }

    void ResetButtonListener()
    {
        var listener = buttonListener;
        // The field is cleared before Stop, so a second call finds nothing to stop.
        buttonListener = null;

        if(listener != null)
            listener.Stop();
    }

    bool ReplacementActive(Replacement r)
    {
        if(_saver != null)
        {
            string vname;
            // Compares the value stored under the override's varPath with varValue; with no saver
            // assigned, no override is active.
            IDataSaver saver = _saver.GetSaverAndName(r.varPath, out vname, true);
            if(saver != null)
            {
                var data = saver.LoadData(vname);
                if(data == r.varValue)
                {
                    return true;
                }
            }
        }

        return false;
    }

    List<Replacement> SetupReplacements()
    {
        List<Replacement> temp = null;

        if(_replaceOverrides != null)
        {
            for(int i = 0; i < _replaceOverrides.Length; i++)
            {
                Replacement r = _replaceOverrides[i];
                if(ReplacementActive(r))
                {
                    // The list is created only when an override is active, so the result is null
                    // when none match.
                    if(temp == null)
                        temp = new List<Replacement>(1);

                    temp.Add(r);
                }
            }
        }

        return temp;
    }

    public void TriggerDialogue(Dialogue dialogue, UpdatableLayer pauseLayer = null, OnDoneFunc onDone = null)
    {
        if(_saver != null)
        {
            IDataSaver hideCutsceneSaver;
            if( (hideCutsceneSaver = _saver.GetSaver("/local/settings")) != null )
            {
                // With hideCutscenes on, only the important events fire and onDone runs at once,
                // with no pause or button listener set up.
                if(SaverOwner.LoadSaveData("hideCutscenes", hideCutsceneSaver, false))
                {
                    dialogue.QuickPlayDialogue();

                    if(onDone != null)
                        onDone();

                    return;
                }
            }
        }

        activeReplacements = SetupReplacements();

        currentPlayer = DialoguePlayer.Instance;

        currentPlayer.PlayDialogue(dialogue, this);
        currentPlayer.OnDialogueEnd += OnDialogueEnd;

        pauseTag = ObjectUpdater.Instance.RequestPause(pauseLayer);
        // Any listener left from an earlier dialogue is stopped before the new one is registered.
        ResetButtonListener();
        buttonListener = _input.RegisterButtonDown(_proceedButtons, ProceedDialogue);

        this.onDone = onDone;
    }

    void OnDialogueEnd(Dialogue dialogue)
    {
        // Unsubscribing first keeps this handler from running again when the player ends a later
        // dialogue.
        currentPlayer.OnDialogueEnd -= OnDialogueEnd;

        ResetButtonListener();

        if(pauseTag != null)
        {
            pauseTag.Release();
            pauseTag = null;
        }

        OnDoneFunc tempDone = onDone;
        // The callback field is cleared before the call, so a callback that starts a new dialogue
        // keeps the onDone it passes in.
        onDone = null;

        if(tempDone != null)
        {
            tempDone();
        }
    }
}
