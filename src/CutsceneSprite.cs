/*
 * Holds the frame list for a flipbook sprite and shows the frame chosen by SetFrame. Start appends
 * async entries after the inline sprites: an entry with a resource path loads through
 * Resources.LoadAsync into its slot, and an entry without one uses its inline sprite. OnDestroy
 * unloads every sprite that was loaded this way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CutsceneSprite : MonoBehaviour
{
    [System.Serializable]
    public class SpriteData
    {
        public Sprite sprite = null;
        public string resource = null;
        public int prio = 0;
    }

    [SerializeField]
    Sprite[] sprites = null;

    [SerializeField]
    SpriteData[] _asyncSprites = null;

    [SerializeField]
    int _startPrio = 0;

    SpriteRenderer spriteRenderer;

    List<Sprite> loadedSprites = new List<Sprite>();
    /// <summary>
    /// Number of loads still running; the stopwatch times the span from the first load starting to
    /// the last one finishing.
    /// </summary>
    int loadCounter = 0;
    System.Diagnostics.Stopwatch gTimer;

    IEnumerator LoadSprite(int index, string path, int prio)
    {
        // StartCoroutine runs each coroutine up to its first yield, so all loads started in Start
        // count up here before any finishes, and the log prints once, for the whole batch.
        if(loadCounter == 0)
        {
            gTimer = System.Diagnostics.Stopwatch.StartNew();
        }
        loadCounter++;

        ResourceRequest res = Resources.LoadAsync<Sprite>(path);
        res.priority = prio;
        yield return res;

        Sprite sprite = res.asset as Sprite;
        loadedSprites.Add(sprite);

        // Until this line runs, the slot holds null, so SetFrame with this index shows no sprite.
        sprites[index] = sprite;

        loadCounter--;
        if(loadCounter == 0)
        {
            gTimer.Stop();
            Debug.Log("loaded " + this.name + "'s async sprites in " + gTimer.ElapsedMilliseconds);
        }
    }

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (_asyncSprites == null || _asyncSprites.Length <= 0)
            return;

        // Example: 3 inline sprites and 2 async entries give an array of 5, with the async ones at
        // indices 3 and 4.
        int spriteIndexOffset = sprites.Length;
        var arr = sprites;

        sprites = new Sprite[sprites.Length + _asyncSprites.Length];
        for(int i = 0; i < arr.Length; i++)
        {
            sprites[i] = arr[i];
        }

        for(int i = 0; i < _asyncSprites.Length; i++)
        {
            SpriteData data = _asyncSprites[i];
            if(!string.IsNullOrEmpty(data.resource))
            {
                StartCoroutine(LoadSprite(i + spriteIndexOffset, data.resource, _startPrio + data.prio));
            }
            else
            {
                sprites[spriteIndexOffset + i] = data.sprite;
            }
        }
    }

    void OnDestroy()
    {
        // Only sprites loaded by LoadSprite are in this list, so inline sprites are not unloaded.
        for(int i = loadedSprites.Count - 1; i >= 0; i--)
        {
            Resources.UnloadAsset(loadedSprites[i]);
        }
        loadedSprites.Clear();
    }

    public void SetFrame(int f)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprites[f];
        }
    }
}
