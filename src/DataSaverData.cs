/*
 * Describes one save slot as an editable asset and performs its file work. It lazily owns a single
 * RealDataSaver and takes the file path from SetSaveFileName or the default file name. It packs
 * path and data into WriteData and ReadData, which DataSaver hands to a worker thread, where
 * SaveData and LoadData run through the given DataIOBase. Thumbnails are stored beside the save,
 * under the same name with a .png extension.
 */
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class DataSaverData : ScriptableObject {
    [System.Serializable]
    public class DebugAddData {
        public string path;
        public string value;
    }

    public class WriteData {
        public string path;
        public RealDataSaver.Data data;
    }

    public class ReadData {
        public string path;
    }

    [SerializeField]
    private string _saverName;

    [SerializeField]
    private string _defaultSaveFile = "default.id2";

    [SerializeField]
    private string _saveFilePattern = "file_%.id";

    [SerializeField]
    private bool _disableSaving;

    [SerializeField]
    private bool _enableThumbnail;

    [SerializeField]
    private int _thumbSizeX;

    [SerializeField]
    private int _thumbSizeY;

    [SerializeField]
    private DebugAddData[] _debugData;

    private RealDataSaver currentSaver;
    private string saverPath;

    #region Private behavior

    private bool DisableSaving {
        get {
            return _disableSaving;
        }
    }

    /// <summary>
    /// An unset or empty name falls back to _defaultSaveFile, e.g. "default.id2".
    /// </summary>
    private string GetSaverPath() {
        string path = saverPath;

        if (string.IsNullOrEmpty(path)) {
            path = _defaultSaveFile;
        }

        return path;
    }

    public string GetThumbnailPath() {
        return MakeThumbnailPath(GetSaverPath());
    }

    /// <summary>
    /// Replaces everything from the last dot; e.g. "default.id2" gives "default.png". The path must
    /// contain a dot, otherwise LastIndexOf returns -1 and Substring throws.
    /// </summary>
    public static string MakeThumbnailPath(string saverPath) {
        return (saverPath.Substring(0, saverPath.LastIndexOf('.'))+".png");
    }

    public List<DataIOBase.SaveFileData> GetAvailableSavers() {
        return DataFileIO.GetCurrentIO().GetAvailableSavers(_saveFilePattern);
    }

    public string GetFreeSavePath() {
        return DataFileIO.GetCurrentIO().GetFreeSaverPath(_saveFilePattern);
    }
    
    #endregion

    /// <summary>
    /// Entries with an empty path are skipped; SaverOwner.GetSaverAndNameByPath resolves each other
    /// entry to a target saver and key, and its value is stored there as string data.
    /// </summary>
    public static void AddDebugData(IDataSaver saver, DebugAddData[] debugData) {
        for (int i = 0; i < debugData.Length; ++i) {
            DebugAddData data = debugData[i];

            if (string.IsNullOrEmpty(data.path)) {
                continue;
            }

            string key;
            IDataSaver target = SaverOwner.GetSaverAndNameByPath(data.path, saver, out key, false);
            target.SaveData(key, data.value);
        }
    }

    #region Saving and loading

    /// <summary>
    /// Created on first use and then reused, so all callers share one in-memory saver per asset.
    /// </summary>
    public RealDataSaver GetSaver() {
        if (currentSaver == null) {
            currentSaver = new RealDataSaver(_saverName);
        }

        return currentSaver;
    }

    public WriteData PrepareSaveData() {
        WriteData data = new WriteData();
        data.path = GetSaverPath();

        data.data = GetSaver().GetSaveData();

        return data;
    }

    public ReadData PrepareLoadData() {
        ReadData data = new ReadData();
        data.path = GetSaverPath();

        return data;
    }

    private static void SaveDataDone(bool success, DataSaver.OnDoneFunc onDone) {
        if (onDone != null) {
            onDone(success, null);
        }
    }

    public void SaveData(WriteData data, DataIOBase fileIO) {
        if (!DisableSaving) {
            fileIO.WriteFile(data.path, data.data);
        }
    }
    
    /// <summary>
    /// A missing or unreadable file yields null and leaves the saver's current values unchanged;
    /// with saving disabled, neither loading nor saving touches the files.
    /// </summary>
    public void LoadData(ReadData data, DataIOBase fileIO) {
        if (!DisableSaving) {
            RealDataSaver.Data fileData = fileIO.ReadFile(data.path);

            if (fileData != null) {
                GetSaver().CopyFromSaveData(fileData);
            }
        }
    }

    /// <summary>
    /// Runs on the calling thread and writes through WriteRawFile, so the thumbnail is also queued
    /// for cloud upload.
    /// </summary>
    public void SaveThumbnail() {
        if (_enableThumbnail) {
            ScreenshotTaker taker = ScreenshotTaker.Instance;

            if (taker != null) {
                DataIOBase fileIO = DataFileIO.GetCurrentIO();
                byte[] data = taker.TakeByteScreenshot(_thumbSizeX, _thumbSizeY);
                string path = GetThumbnailPath();

                fileIO.WriteRawFile(path, data);
            }
        }
    }

    public byte[] GetThumbnail() {
        if (_enableThumbnail) {
            DataIOBase fileIO = DataFileIO.GetCurrentIO();
            return fileIO.ReadRawFile(GetThumbnailPath());
        }

        return null;
    }

    public void SetSaveFileName(string name) {
        this.saverPath = name;
    }

    #endregion
}
