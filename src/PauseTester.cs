/*
 * Requests and releases pauses on update layers from inspector fields. Ticking _apply requests a
 * pause on _layerToPause and keeps its tag, releases one kept tag for _layerToUnpause, then clears
 * both fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class PauseTester : MonoBehaviour {
    private class TagTracker {
        public UpdatableLayer layer;
        public ObjectUpdater.PauseTag tag;

        public TagTracker(UpdatableLayer layer, ObjectUpdater.PauseTag tag) {
            this.layer = layer;
            this.tag = tag;
        }
    }

    [SerializeField]
    UpdatableLayer _layerToPause, _layerToUnpause;
    [SerializeField]
    bool _apply;
    List<TagTracker> trackers = new List<TagTracker>();

    // Update is called once per frame
    void Update () {
        if (_apply) {
            _apply = false;
            if (_layerToPause != null) {
                ObjectUpdater.PauseTag tag = ObjectUpdater.Instance.RequestPause(_layerToPause);
                trackers.Add(new TagTracker(_layerToPause, tag));
            }
            if (_layerToUnpause != null) {
                // Searching from the end releases the most recent pause on that layer, and the
                // break limits each apply to one release; if both fields name the same layer, the
                // tag just added is the one released.
                for (int i = trackers.Count - 1; i >= 0; i--) {
                    if (trackers[i].layer == _layerToUnpause) {
                        trackers[i].tag.Release();
                        trackers.RemoveAt(i);
                        break;
                    }
                }
            }
            _layerToPause = _layerToUnpause = null;
        }
    }
}
