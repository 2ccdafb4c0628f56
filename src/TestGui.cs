/*
 * Key-rebinding screen. Start fills the GUI content with one entry per input button, showing its
 * keys, then connects the layout and wires Confirm and Cancel. Clicking an entry listens for one
 * key press; GotKeydown records that key in alteredKeys and updates only the entry's display.
 * Confirm writes the pending keys into the buttons and saves; Cancel redraws the changed entries
 * from the buttons' unchanged data. remapListener and ignoreButton gate which clicks can start a
 * new capture.
 */
using UnityEngine;

using System.Collections.Generic;

public class TestGui : MonoBehaviour
{

    [SerializeField]
    private GameObject _layout;

    [SerializeField]
    private bool _layoutIsPrefab;

    [SerializeField]
    private MappedInput _input;

    [SerializeField]
    private TextLoader _textLoader;

    [SerializeField]
    private SaverOwner _saver;

    /// <summary>
    /// Non-null only while waiting for a key; while it is set, ClickedListBtn ignores clicks, so
    /// one capture runs at a time.
    /// </summary>
    private MappedInput.ButtonEventListener remapListener;

    private GuiNode buttonListRoot;

    /// <summary>
    /// Pending key lists per button, kept apart from the buttons until Confirm. A button's first
    /// captured key starts an empty list, so pressing J on a button bound to Space shows only J,
    /// and a second capture of K shows J and K.
    /// </summary>
    private Dictionary<InputButton, List<KeyCode>> alteredKeys =
        new Dictionary<InputButton, List<KeyCode>>();

    /// <summary>
    /// The button that just captured a key. The next click on that same button is swallowed once
    /// and clears this field.
    /// </summary>
    private InputButton ignoreButton;
    
    /// <summary>
    /// Puts a "keyList" of entries, each holding one "keyName", into toData, or into new content
    /// when toData is null. An empty key array gives an empty list.
    /// </summary>
    private static GuiContentData AddKeyList(GuiContentData toData, KeyCode[] keys)
    {
        if (toData == null)
        {
            toData = new GuiContentData();
        }

        var keyList = new List<GuiContentData>();

        for (int i = 0; i < keys.Length; i++)
        {
            var cBind = new GuiContentData();
            cBind.SetValue("keyName", keys[i].ToString());
            keyList.Add(cBind);
        }

        toData.SetValue("keyList", keyList);
        return toData;
    }

    /// <summary>
    /// Buttons with no keys are skipped and never get a GUI entry. The "btnTag" on each entry is
    /// what GetNodeByTag later uses to find that button's node.
    /// </summary>
    private static GuiContentData SetupButtonList(GuiContentData toData, InputButton[] btns, 
        StringHolder strings, GuiNode.OnVoidFunc clickFunc)
    {

        if (toData == null)
        {
            toData = new GuiContentData();
        }

        //have to internalize this for each item for event from value to work right
        var btnList = new List<GuiContentData>();
        
        for (int i = 0; i < btns.Length; i++)
        {
            var cBtn = btns[i];

            if (cBtn.Data.buttons.Length == 0)
            {
                continue;
            }

            var btnBind = new GuiContentData();

            btnBind.SetValue("btnName", strings.GetString(cBtn.name));
            //nonstatic method, need to do this
            btnBind.SetValue("btnEvent", new GuiNode.VoidBinding(clickFunc, cBtn));
            //for linking events to outside.
            btnBind.SetValue("btnTag", cBtn);

            AddKeyList(btnBind, cBtn.Data.buttons);

            //add it to list
            btnList.Add(btnBind);
        }

        toData.SetValue("buttons", btnList);
        return toData;
    }
    
    
    /// <summary>
    /// The content has to be filled before connecting, because Connect and CreateAndConnect take
    /// dataIn. The click handlers are attached after connection, from the trackers named btnConfirm
    /// and btnCancel; buttonList is kept so entries can be found by tag.
    /// </summary>
    private void Start()
    {
        _input.StartInput(_saver);

        GuiBindData guiData;
        var dataIn = new GuiBindInData(null, null);

        if (_input != null)
        {
            SetupButtonList(dataIn.Content, _input.GetAllButtons(), _textLoader.GetStrings(), 
                ClickedListBtn);
        }

        // A layout flagged as a prefab goes through CreateAndConnect; otherwise the existing
        // object is connected directly.
        if (_layoutIsPrefab)
        {
            guiData = GuiNode.CreateAndConnect(_layout, dataIn);
        }
        else
        {
            guiData = GuiNode.Connect(_layout, dataIn);
        }

        var btnConfirm = guiData.GetTrackerEvent<IGuiOnclick>("btnConfirm");
        btnConfirm.onclick = ClickedConfirm;

        var btnCancel = guiData.GetTrackerEvent<IGuiOnclick>("btnCancel");
        btnCancel.onclick = ClickedCancel;

        buttonListRoot = guiData.GetTracker("buttonList");
    }

    /// <summary>
    /// ResetData is called before the keys are added, so a pending list replaces the button's keys
    /// rather than adding to them. The keys go in the order they were captured, and the pending set
    /// is emptied before saving.
    /// </summary>
    private void ClickedConfirm(object context)
    {
        Debug.Log("Applying and saving button changes");

        foreach (var pair in alteredKeys)
        {
            var cKey = pair.Key;
            var keyList = pair.Value;

            cKey.ResetData();
            
            for (int i = 0; i < keyList.Count; i++)
            {
                cKey.AddKey(keyList[i]);
            }
        }

        alteredKeys.Clear();

        _saver.SaveAll(true, null);
    }

    /// <summary>
    /// Nothing was written to the buttons yet, so cNode only needs its display rebuilt from the
    /// button's current Data.
    /// </summary>
    private void ClickedCancel(object context)
    {
        Debug.Log("Resetting button changes");

        foreach (var pair in alteredKeys)
        {
            var cKey = pair.Key;
            var originalData = cKey.Data;

            var cNode = buttonListRoot.GetNodeByTag(cKey);

            var keyData = AddKeyList(null, originalData.buttons);
            cNode.ApplyContent(keyData, false);
        }

        alteredKeys.Clear();
    }

    /// <summary>
    /// The listener is stopped first, so each click captures exactly one key. The entry's display
    /// is rebuilt from the whole pending list, not only the new key.
    /// </summary>
    private void GotKeydown(KeyCode key, InputButton forButton)
    {
        if (remapListener != null)
        {
            remapListener.Stop();
            remapListener = null;
        }

        Debug.Log("got key " + key + " for " + forButton.name);

        List<KeyCode> mappedKeys;
        if (!alteredKeys.TryGetValue(forButton, out mappedKeys))
        {
            mappedKeys = new List<KeyCode>();
            alteredKeys.Add(forButton, mappedKeys);
        }

        mappedKeys.Add(key);

        var cNode = buttonListRoot.GetNodeByTag(forButton);
        var keyData = AddKeyList(null, mappedKeys.ToArray());
        cNode.ApplyContent(keyData, false);

        ignoreButton = forButton;
    }

    /// <summary>
    /// context is the InputButton given to the VoidBinding in SetupButtonList.
    /// </summary>
    private void ClickedListBtn(object context)
    {
        var btn = (InputButton)context;

        if (remapListener != null)
        {
            return;
        }

        if (btn == ignoreButton)
        {
            ignoreButton = null;
            return;
        }

        Debug.Log("let's remap " + btn.name);

        remapListener = _input.RegisterKeyDown(code => GotKeydown(code, btn), -1);
    }
}
