/*
 * Connects a SaverOwner's world storage to the shared event motivator: reloads restore event state
 * from an "events" sub-saver, and gathers write it back. If storage is already ready when the
 * component wakes, the data loads at once.
 */
using UnityEngine;

public class LevelEventMotivatorBinding : MonoBehaviour
{
    [SerializeField]
    private SaverOwner _saver;

    private LevelEventMotivator Motivator
    {
        get
        {
            if (savedMotivator == null)
            {
                savedMotivator = LevelEventMotivator.MainMotivator;
            }
            return savedMotivator;
        }
    }

    private LevelEventMotivator savedMotivator;

    private void Awake()
    {
        if (_saver != null)
        {
            _saver.OnReloadData += LoadData;
            _saver.OnGatherData += SaveData;
            if (_saver.IsReady)
            {
                LoadData();
            }
        }
    }

    /// <summary>
    /// Removes the same handlers that Awake added, so the saver no longer calls into this component
    /// after destruction.
    /// </summary>
    private void OnDestroy()
    {
        if (_saver != null)
        {
            _saver.OnReloadData -= LoadData;
            _saver.OnGatherData -= SaveData;
        }
    }

    private void LoadData()
    {
        IDataSaver saver = _saver.WorldStorage;
        // When no "events" entry exists, nothing is loaded and the motivator's current state is
        // left untouched.
        if (saver.HasLocalSaver("events"))
            Motivator.LoadCurrent(saver.GetLocalSaver("events"));
    }

    private void SaveData()
    {
        IDataSaver saver = _saver.WorldStorage;
        // Every save writes into an empty "events" sub-saver obtained from storage.
        Motivator.SaveCurrent(saver.GetEmptyLocalSaver("events"));
    }
}
