/*
 * Lets a scene object take part in saving. It exposes its SaverOwner's storages, including
 * sub-savers named by _linkLocalName, and relays the owner's gather request to a single listener
 * set through SetGatherDataListener.
 */
using UnityEngine;

/// <summary>
/// Drop into every gameObject you would like to save data on.
/// </summary>
[ExecuteInEditMode]
public class DataSaveLink : MonoBehaviour {
    [SerializeField]
    private SaverOwner _saverOwner;

    [SerializeField]
    private string _linkLocalName;

    private SaverOwner.OnRequestFunc onGatherData;

    private void Awake() {
        // Subscribes only in play mode because the component also runs in the editor; OnDestroy
        // unsubscribes whenever an owner is set.
        if (Application.isPlaying && _saverOwner != null) {
            _saverOwner.OnGatherData += GatherData;
        }
    }

    private void OnDestroy() {
        if (_saverOwner != null) {
            _saverOwner.OnGatherData -= GatherData;
        }
    }

    private void GatherData() {
        if (onGatherData != null) {
            onGatherData();
        }
    }

    public IDataSaver LocalStorage {
        get {
            return _saverOwner.LocalStorage;
        }
    }

    public IDataSaver LevelStorage {
        get {
            return _saverOwner.LevelStorage;
        }
    }

    public IDataSaver WorldStorage {
        get {
            return _saverOwner.WorldStorage;
        }
    }

    public IDataSaver GlobalStorage {
        get {
            return _saverOwner.GlobalStorage;
        }
    }

    /// <summary>
    /// Sub-saver of LocalStorage keyed by this link's name; like the other storage properties, it
    /// needs _saverOwner to be assigned.
    /// </summary>
    public IDataSaver LinkLocalStorage {
        get {
            return LocalStorage.GetLocalSaver(_linkLocalName);
        }
    }

    public IDataSaver LinkLocalLevelStorage {
        get {
            return LevelStorage.GetLocalSaver(_linkLocalName);
        }
    }

    /// <summary>
    /// Replaces any earlier listener; passing null stops the forwarding.
    /// </summary>
    public void SetGatherDataListener(SaverOwner.OnRequestFunc onGather) {
        onGatherData = onGather;
    }
}
