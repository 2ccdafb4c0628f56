/*
 * Runs a DataSaverData's save or load on a background thread and reports the result on Unity's
 * main thread. SignalWrite and SignalRead prepare the work on the caller's thread, start a
 * ThreadFrame and enable the component so that Update polls it each frame. When the thread ends,
 * Update delivers the callback and disables the component again. Starting another job, or
 * destroying the object, first blocks until the current job ends. The IDataSaver members forward
 * straight to the RealDataSaver taken from the asset.
 */
using UnityEngine;
using System;
using System.Threading;

public class DataSaver : MonoBehaviour, IDataSaver {
    public delegate void OnDoneFunc(bool success, string msg);

    /// <summary>
    /// Owns one worker thread and its outcome; SendDone reads the outcome fields only after the
    /// thread has ended.
    /// </summary>
    public class ThreadFrame {
        public delegate void ThreadFunc();

        private string name;
        private OnDoneFunc onDone;
        private DataSaverData.WriteData writeData;
        private ThreadFunc threadFunc;

        private bool success;
        private string msg;

        private Thread thread;

        public ThreadFrame(string name, ThreadFunc func, OnDoneFunc onDone) {
            this.name = name;
            this.onDone = onDone;
            this.threadFunc = func;

            thread = new Thread(this.RealThreadFunc);
            thread.Start();
        }

        /// <summary>
        /// Catches every exception, so a failing save still ends the thread normally and is
        /// recorded as success false with its message and stack trace.
        /// </summary>
        private void RealThreadFunc(object o) {
            try
            {
                threadFunc();

                success = true;
                msg = null;
            }
            catch (Exception e)
            {
                success = false;
                msg = e.Message + "\n" + e.StackTrace;
            }
        }

        /// <summary>
        /// Does nothing while the thread runs. It clears thread and onDone before calling back, so
        /// a second SendDone does nothing. An exception from the callback is logged rather than
        /// rethrown, and a failure with no callback is still logged.
        /// </summary>
        public void SendDone() {
            if (thread == null || thread.IsAlive) {
                return;
            }

            thread = null;

            OnDoneFunc funcCopy = onDone;
            onDone = null;

            bool successCopy = success;
            string msgCopy = msg;
            msg = null;

            if (funcCopy != null) {
                try {
                    funcCopy(successCopy, msgCopy);
                }
                catch (Exception e) {
                    Debug.LogError("Error in DataSaver callback: " + e.Message+"\n"+e.StackTrace);
                }
            }
            else if (!successCopy) {
                Debug.LogError("Error in SaveData thread" + name + ": " + msgCopy);
            }
        }

        /// <summary>
        /// True once there is nothing left to wait for: either the thread has ended or SendDone has
        /// already run.
        /// </summary>
        public bool Poll() {
            if (thread == null) {
                return true;
            }

            if (!thread.IsAlive) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks the calling thread until the worker ends, then delivers the callback
        /// synchronously.
        /// </summary>
        public void ForceFinish() {
            if (thread != null) {
                Debug.LogWarning("Attempt to abort SaveData thread " + name);
                thread.Join();
                SendDone();
            }
        }
    }

    [SerializeField]
    private DataSaverData _rootData;

    private RealDataSaver root;

    private ThreadFrame currentThread;

    private void Awake() {
        if (_rootData != null) {
            root = _rootData.GetSaver();
        }
    }

    private void OnDestroy() {
        FinishCurrentJob();
    }

    /// <summary>
    /// The field is cleared first, so a callback that starts a new job finds no current job instead
    /// of joining the frame being finished.
    /// </summary>
    private void FinishCurrentJob() {
        if (currentThread != null) {
            ThreadFrame t = currentThread;
            currentThread = null;

            t.ForceFinish();
        }
    }

    private void Update() {
        if (currentThread == null) {
            // With no job there is nothing to poll, so the component turns itself off until
            // SignalWrite or SignalRead enables it again.
            enabled = false;
            return;
        }

        if (currentThread.Poll()) {
            ThreadFrame t = currentThread;
            currentThread = null;

            t.SendDone();

            enabled = false;
        }
    }

    private static void ThreadWriteFunc(DataSaverData rootData, DataSaverData.WriteData writeData, DataIOBase fileIO) {
        rootData.SaveData(writeData, fileIO);
    }

    private static void ThreadReadFunc(DataSaverData rootData, DataSaverData.ReadData readData, DataIOBase fileIO) {
        rootData.LoadData(readData, fileIO);
    }

    #region IDataSaver implementation

    public void SaveData(string key, string value) {
        root.SaveData(key, value);
    }

    public void SaveBool(string key, bool value) {
        root.SaveBool(key, value);
    }

    public void SaveInt(string key, int value) {
        root.SaveInt(key, value);
    }

    public void SaveFloat(string key, float value) {
        root.SaveFloat(key, value);
    }

    public string LoadData(string key) {
        return root.LoadData(key);
    }

    public bool LoadBool(string key) {
        return root.LoadBool(key);
    }

    public int LoadInt(string key) {
        return root.LoadInt(key);
    }

    public float LoadFloat(string key) {
        return root.LoadFloat(key);
    }

    public string[] GetAllDataKeys() {
        return root.GetAllDataKeys();
    }

    public string[] GetLocalSaverNames() {
        return root.GetLocalSaverNames();
    }

    public bool HasData(string key) {
        return root.HasData(key);
    }
    
    public bool HasLocalSaver(string name) {
        return root.HasLocalSaver(name);
    }

    public IDataSaver GetLocalSaver(string name) {
        return root.GetLocalSaver(name);
    }

    public IDataSaver GetEmptyLocalSaver(string name) {
        return root.GetEmptyLocalSaver(name);
    }

    public void ClearLocalSaver(string name) {
        root.ClearLocalSaver(name);
    }

    public void ClearValue(string name) {
        root.ClearValue(name);
    }

    #endregion

    #region Public calls

    public void SignalWrite(OnDoneFunc onDone) {
        FinishCurrentJob();

        enabled = true;

        // The data to write is gathered here on the calling thread, before the worker starts; the
        // worker only writes it.
        DataSaverData.WriteData data = _rootData.PrepareSaveData();
        DataIOBase fileIO = DataFileIO.GetCurrentIO();

        currentThread = new ThreadFrame("Save", delegate () {
            ThreadWriteFunc(_rootData, data, fileIO);
        }, onDone);
    }

    public void SignalRead(OnDoneFunc onDone) {
        FinishCurrentJob();

        enabled = true;

        // Only the path is resolved here; reading the file and copying it into the RealDataSaver
        // happen on the worker.
        DataSaverData.ReadData data = _rootData.PrepareLoadData();
        DataIOBase fileIO = DataFileIO.GetCurrentIO();

        currentThread = new ThreadFrame("Load", delegate () {
            ThreadReadFunc(_rootData, data, fileIO);
        }, onDone);
    }

    /// <summary>
    /// Synchronous form of SignalWrite; exceptions propagate, so the log line is reached only after
    /// a successful write.
    /// </summary>
    public void Write() {
        ThreadWriteFunc(_rootData, _rootData.PrepareSaveData(), DataFileIO.GetCurrentIO());

        Debug.Log(name + " data saved successfully");
    }

    public void Read() {
        ThreadReadFunc(_rootData, _rootData.PrepareLoadData(), DataFileIO.GetCurrentIO());

        Debug.Log(name + " data loaded successfully");
    }

    /// <summary>
    /// Replaces both the asset and the saver, so IDataSaver calls and file jobs use the same asset.
    /// </summary>
    public void SetRoot(DataSaverData data) {
        this._rootData = data;
        this.root = data.GetSaver();
    }

    #endregion
}
