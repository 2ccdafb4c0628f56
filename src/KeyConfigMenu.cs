/*
 * Runs a key-rebinding menu: Start binds the GUI layout and its Confirm, Cancel and Default
 * buttons, and Show fills one row per input button with its current keys. Clicking a row starts a
 * key-down listener, and the captured key goes into alteredKeys as a pending change. Pending
 * changes are checked so that no key is shared between buttons, and they are written to the inputs
 * and saved only on Confirm. Start must run before Show, because mainWnd and buttonListRoot are
 * assigned there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KeyConfigMenu : MonoBehaviour {
    [SerializeField] private GameObject _layout;
    [SerializeField] private bool _layoutIsPrefab;
    [SerializeField] private MappedInput _input;
    [SerializeField] private SaverOwner _saver;
    private MappedInput.ButtonEventListener remapListener;
    private InputButton currentRemap;

    private GuiNode buttonListRoot;
    private GuiWindow mainWnd;

    /// <summary>
    /// Pending changes per button: a list holds the replacement keys, and a null value marks a
    /// reset to defaults.
    /// </summary>
    private Dictionary<InputButton, List<KeyCode>> alteredKeys = new Dictionary<InputButton, List<KeyCode>>();

    /// <summary>
    /// Set when a key is captured and cleared in the next Update, so a cancel click arriving before
    /// then is ignored.
    /// </summary>
    private bool ignoreCancelFrame;
    /// <summary>
    /// The next click on this row is swallowed once, so the press that finished a remap does not
    /// immediately start another.
    /// </summary>
    private InputButton ignoreButton;

    private GuiWindow previousWnd;

    /// <summary>
    /// Creates the content if null and writes one "keyName" entry per key, marking the row as not a
    /// placeholder.
    /// </summary>
    private static GuiContentData AddKeyList(GuiContentData toData, KeyCode[] keys) {
        if (toData == null) {
            toData = new GuiContentData();
        }
        var keyList = new List<GuiContentData>();
        for (var i = 0; i < keys.Length; i++) {
            var keyData = new GuiContentData();
            keyData.SetValue("keyName", keys[i]);
            keyList.Add(keyData);
        }
        toData.SetValue("keyList", keyList);
        toData.SetValue("isDummy", false);
        return toData;
    }

    /// <summary>
    /// Writes an empty key list flagged as a placeholder, which is shown while a remap is waiting
    /// for a key.
    /// </summary>
    private static GuiContentData AddDummyKeyList(GuiContentData toData) {
        if (toData == null) {
            toData = new GuiContentData();
        }
        var keyList = new List<GuiContentData>();
        toData.SetValue("keyList", keyList);
        toData.SetValue("isDummy", true);
        return toData;
    }

    /// <summary>
    /// Buttons with no current keys get no row, so later GetNodeByTag lookups for them return null,
    /// which ClickedDefault and CancelRemap check for.
    /// </summary>
    private static GuiContentData SetupButtonList(GuiContentData toData, InputButton[] btns, GuiNode.OnVoidFunc clickFunc)
    {
        if (toData == null) {
            toData = new GuiContentData();
        }
        var butonList = new List<GuiContentData>();
        for (var i = 0; i < btns.Length; i++) {
            var btn = btns[i];
            if (btn.Data.buttons.Length == 0) {
                // skip
                continue;
            }
            var butData = new GuiContentData();
            butData.SetValue("btnName", btn.name);
            butData.SetValue("btnEvent", new GuiNode.VoidBinding(clickFunc, btn));
            // The button itself is the tag that GetNodeByTag later uses to find this row.
            butData.SetValue("btnTag", btn);
            AddKeyList(butData, btn.Data.buttons);
            butonList.Add(butData);
        }
        toData.SetValue("buttons", butonList);
        return toData;
    }

    private void Start() {
        var inData = new GuiBindInData(null,null);

        GuiBindData boundData;
        if (_layoutIsPrefab) {
            boundData = GuiNode.CreateAndConnect(_layout, inData);
        } else {
            boundData = GuiNode.Connect(_layout, inData);
        }

        boundData.GetTrackerEvent<IGuiOnclick>("key.btnConfirm").onclick = ClickedConfirm;
        boundData.GetTrackerEvent<IGuiOnclick>("key.btnCancel").onclick = ClickedCancel;
        boundData.GetTrackerEvent<IGuiOnclick>("key.btnDefault").onclick = ClickedDefault;

        buttonListRoot = boundData.GetTracker("key.buttonList");

        mainWnd = boundData.GetTracker<GuiWindow>("keyConfigRoot");
    }

    /// <summary>
    /// The copy shares the list objects held in alteredKeys, so these lists must not be modified
    /// here.
    /// </summary>
    private Dictionary<InputButton, List<KeyCode>> GatherCanonSetup() {
        var gathered = new Dictionary<InputButton, List<KeyCode>>(alteredKeys);
        var all = _input.GetAllButtons();
        foreach (var inputButton in all) {
            List<KeyCode> li;
            // A missing entry falls back to the button's current keys; a null entry (reset
            // requested) falls back to its defaults.
            if (!gathered.TryGetValue(inputButton, out li)) {
                gathered[inputButton] = new List<KeyCode>(inputButton.Data.buttons);
            } else if (li == null) {
                gathered[inputButton] = new List<KeyCode>(inputButton.DefaultData.buttons);
            }
        }
        return gathered;
    }

    static bool ListsOverlap(List<KeyCode> l0, List<KeyCode> l1) {
        for (var i = 0; i < l0.Count; i++) {
            if (l1.IndexOf(l0[i]) != -1) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares every pair of effective key lists; for example, Jump [Space] and Fire [Space]
    /// returns false, and a single shared key anywhere makes the setup invalid.
    /// </summary>
    bool CheckSetup() {
        var gathered = GatherCanonSetup();

        var lists = new List<List<KeyCode>>(gathered.Count);
        foreach (var kv in gathered) {
            lists.Add(kv.Value);
        }

        for (var i = 0; i < lists.Count; i++) {
            var l0 = lists[i];
            for (var j = i + 1; j < lists.Count; j++) {
                var l1 = lists[j];
                if (ListsOverlap(l0, l1)) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Does nothing while a key is being captured or while the setup is invalid.
    /// </summary>
    private void ClickedConfirm(object context)
    {
        if (remapListener != null) {
            return;
        }
        if (!CheckSetup()) {
            return;
        }
        foreach (var kvp in alteredKeys) {
            var input = kvp.Key;
            var keys = kvp.Value;

            // Every pending button is reset first; a null (reset) entry gets only ResetData, and a
            // list entry has its keys added back in order.
            input.ResetData();
            if (keys != null) {
                for (var i = 0; i < keys.Count; i++) {
                    input.AddKey(keys[i]);
                }
            }
        }
        alteredKeys.Clear();
        _saver.SaveGlobal();
        Hide();
    }

    /// <summary>
    /// Cancel discards all pending changes without touching the inputs.
    /// </summary>
    private void ClickedCancel(object context) {
        if (remapListener != null || ignoreCancelFrame) {
            return;
        }
        alteredKeys.Clear();
        Hide();
    }

    private void ClickedDefault(object context)
    {
        CancelRemap();

        // Only buttons with WantsSave get a reset marker, but every shown row displays its default
        // keys. The invalid flag is then cleared without running CheckSetup.
        alteredKeys.Clear();
        var all = _input.GetAllButtons();
        for (var i = 0; i < all.Length; i++) {
            var inp = all[i];
            var listNode = buttonListRoot.GetNodeByTag(inp);
            if (listNode != null) {
                if (inp.WantsSave) {
                    alteredKeys.Add(inp, null);
                }
                var data = AddKeyList(null, inp.DefaultData.buttons);
                listNode.ApplyContent(data, false);
            }
        }

        UpdateInvalidSetupFlag(false);
    }

    private void UpdateInvalidSetupFlag(bool invalid, GuiContentData cont = null) {
        if (cont == null) {
            cont = new GuiContentData();
        }
        cont.SetValue("invalidSetup", invalid);
        mainWnd.ApplyContent(cont, true);
    }

    /// <summary>
    /// Stops any listener and redraws the row being remapped, using its pending list if there is
    /// one and otherwise its default keys.
    /// </summary>
    private void CancelRemap()
    {
        if (remapListener != null) {
            remapListener.Stop();
            remapListener = null;
        }

        if (currentRemap != null) {

            var rmp = currentRemap;
            currentRemap = null;

            var listNode = buttonListRoot.GetNodeByTag(rmp);
            if (listNode != null) {

                KeyCode[] keys;

                List<KeyCode> alt;
                if (alteredKeys.TryGetValue(rmp, out alt) && alt != null) {
                    keys = alt.ToArray();
                } else {
                    keys = rmp.DefaultData.buttons;
                }

                var data = AddKeyList(null, keys);
                listNode.ApplyContent(data, false);
            }
        }
    }

    /// <summary>
    /// The listener is stopped after the first key, so each click captures exactly one key.
    /// </summary>
    private void GotKeydown(KeyCode key, InputButton forButton)
    {
        if (remapListener != null)
        {
            remapListener.Stop();
            remapListener = null;
        }

        ignoreCancelFrame = true;

        List<KeyCode> keyList;
        // When there is no pending list, or only a reset marker, a fresh list is started. For
        // example, a button bound to [W, Up] with nothing pending becomes [S] when S is pressed. A
        // later remap that captures Up then gives [S, Up], and pressing a key that is already
        // listed changes nothing.
        if (!alteredKeys.TryGetValue(forButton, out keyList) || keyList == null) {
            keyList = new List<KeyCode>();
            alteredKeys[forButton] = keyList;
        }
        if (!keyList.Contains(key)) {
            keyList.Add(key);
        }

        // set label
        var listNode = buttonListRoot.GetNodeByTag(forButton);
        var data = AddKeyList(null, keyList.ToArray());
        listNode.ApplyContent(data, false);

        // mark it as a wannabe ignore
        ignoreButton = forButton;

        // Shows the warning immediately if the new key collides with another button.
        UpdateInvalidSetupFlag(!CheckSetup());
    }

    void ClickedListBtn(object context)
    {
        // The context is the InputButton bound to the row in SetupButtonList.
        var btn = (InputButton) context;
        if (remapListener != null) {
            return;
        }

        if (btn == ignoreButton) {
            ignoreButton = null;
            return;
        }

        var listNode = buttonListRoot.GetNodeByTag(btn);
        var data = AddDummyKeyList(null);
        listNode.ApplyContent(data, false);

        remapListener = _input.RegisterKeyDown(
            (KeyCode code) => GotKeydown(code, btn),
            -1);

        currentRemap = btn;
    }

    /// <summary>
    /// The previous window is remembered so that Hide can return to it. The rows are rebuilt from
    /// the buttons' current keys, and the invalid flag is cleared in the same content update.
    /// </summary>
    public void Show(GuiWindow prev, GuiNode.OnVoidFunc onDone) {
        mainWnd.Show(onDone, prev);
        previousWnd = prev;

        var data = new GuiContentData();
        if (_input != null) {
            SetupButtonList(data, _input.GetAllButtons(), ClickedListBtn);
        }
        UpdateInvalidSetupFlag(false, data);
    }

    public void Hide() {
        // Ends any capture first, so that no listener outlives the menu.
        CancelRemap();

        var backToWnd = previousWnd;
        previousWnd = null;

        mainWnd.Hide(backToWnd);
    }

    private void Update()
    {
        if (ignoreCancelFrame) {
            ignoreCancelFrame = false;
        }
    }
}
