using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Clouds files and uploads them to platform-supported cloud storages.
/// </summary>
public class Clouder : MonoBehaviour {
    /// <summary>
    /// Implementations are made by Clouder.GetUplink through a static Create method. Each operation
    /// returns at once and reports its end through onDone, which may run on another thread.
    /// </summary>
    public interface IUplink {
        /// <summary>
        /// Is there too much files to upload?
        /// </summary>
        /// <returns><c>true</c>, if quota limit exceeded, <c>false</c> otherwise.</returns>
        bool CheckQuotaExceeded();

        /// <summary>
        /// Pushes the file to cloud.
        /// </summary>
        /// <param name="path">New file path.</param>
        /// <param name="data">Data to push.</param>
        /// <param name="onDone">Function to call when process is done.</param>
        /// <returns>True when operation has started successfully.</returns>
        bool PushFile(string path, byte[] data, OnDoneFunc onDone);

        /// <summary>
        /// Copies the file in cloud.
        /// </summary>
        /// <param name="from">File to copy.</param>
        /// <param name="to">New file path.</param>
        /// <param name="onDone">Function to call when process is done.</param>
        /// <returns>True when operation has started successfully.</returns>
        bool CopyFile(string from, string to, OnDoneFunc onDone);

        /// <summary>
        /// Deletes the file from cloud.
        /// </summary>
        /// <param name="path">File to delete.</param>
        /// <param name="onDone">Function to call when process is done.</param>
        /// <returns>True when operation has started successfully.</returns>
        bool DeleteFile(string path, OnDoneFunc onDone);

        /// <summary>
        /// Upload all cloudded files to the server.
        /// </summary>
        /// <param name="onDone">Function to call when process is done.</param>
        /// <returns>True when operation has started successfully.</returns>
        bool SyncFiles(OnDoneFunc onDone);
    }

    /// <summary>
    /// Pairs a deferred uplink call with its completion callback. FinishJob fills result and
    /// message, and Update reads them on the main thread.
    /// </summary>
    private class Job {
        private JobFunc job;
        private OnDoneFunc onDone;

        public bool result;
        public string message;

        public void SetJob(OnDoneFunc onDone, JobFunc job) {
            this.job = job;
            this.onDone = onDone;
        }

        public bool DoJob() {
            return job(onDone);
        }
    }

    private delegate bool JobFunc(OnDoneFunc onDone);

    public delegate void OnDoneFunc(bool success, string msg);

    public const int MaxFileSize = 204800; //in bytes
    
    private Queue<Job> newJobs = new Queue<Job>();
    private Queue<Job> addNewJobs = new Queue<Job>();
    private List<Job> doneJobs = new List<Job>();
    private List<Job> activeJobs = new List<Job>();

    private bool isAdding = false;
    private bool gotNewStuff = false;

    private static IUplink CurrentUplink;
    private static bool IsInited;

    private static Clouder savedInstance = null;
    
    #region Internal calls

    /// <summary>
    /// Can be called from any thread. While Update is starting jobs it holds the newJobs lock, so
    /// jobs added then go to addNewJobs and move over after that pass.
    /// </summary>
    private void AddNewJob(JobFunc func) {
        Job j = new Job();
        // The callback captures j so the uplink's completion can be matched to this job in
        // activeJobs.
        j.SetJob(delegate(bool succ, string msg) {
            FinishJob(succ, msg, j);
        }, func);

        if (isAdding) {
            lock (addNewJobs) {
                addNewJobs.Enqueue(j);
                // Keeps IsReady false until an Update has started the job.
                gotNewStuff = true;
            }

        } else {
            lock(newJobs) {
                newJobs.Enqueue(j);
                gotNewStuff = true;
            }
        }
    }

    /// <summary>
    /// Runs on whatever thread the uplink calls onDone from, so it only records the outcome. Update
    /// removes the job from activeJobs on the main thread.
    /// </summary>
    private void FinishJob(bool success, string message, Job job) {
        lock(doneJobs) {
            job.result = success;
            job.message = message;
            doneJobs.Add(job);
        }
    }

    private void DoPushToCloud(string path, byte[] data) {
        AddNewJob(delegate(OnDoneFunc onDone){
            return CurrentUplink.PushFile(path, data, onDone);
        });
    }
    
    private void DoCopyFile(string from, string to) {
        AddNewJob(delegate(OnDoneFunc onDone){
            return CurrentUplink.CopyFile(from, to, onDone);
        });
    }

    private void DoDeleteFile(string path) {
        AddNewJob(delegate(OnDoneFunc onDone){
            return CurrentUplink.DeleteFile(path, onDone);
        });
    }
    
    private void DoSyncAllFiles() {
        AddNewJob(delegate(OnDoneFunc onDone){
            return CurrentUplink.SyncFiles(onDone);
        });
    }

    private bool DoCheckQuotaExceeded() {
        return CurrentUplink.CheckQuotaExceeded();
    }

    /// <summary>
    /// Ready means no job is in flight and no queued job waits to start.
    /// </summary>
    private bool CheckIfReady() {
        return (activeJobs.Count == 0 && !gotNewStuff);
    }

    #endregion

    #region Unity

    private void Update() {
        isAdding = true;

        lock (newJobs) {
            // Jobs start in FIFO order. The first job whose call returns false stays at the head
            // and is retried next frame, holding back the jobs behind it.
            while (newJobs.Count > 0 && newJobs.Peek().DoJob()) {
                activeJobs.Add(newJobs.Dequeue());
            }

            gotNewStuff = newJobs.Count > 0;
        }

        isAdding = false;

        // Jobs added during the pass above are started on the next Update.
        lock(addNewJobs) {
            lock(newJobs) {
                while (addNewJobs.Count > 0) {
                    newJobs.Enqueue(addNewJobs.Dequeue());
                    gotNewStuff = true;
                }
            }
        }
        
        // Completed jobs leave activeJobs here. Failures are only logged and never retried.
        lock (doneJobs) {
            for (int i = doneJobs.Count - 1; i >= 0; --i) {
                Job j = doneJobs[i];
                activeJobs.Remove(j);

                if (!j.result) {
                    Debug.LogWarning("Error in Clouder job: "+j.message);
                }
            }

            doneJobs.Clear();
        }
    }

    #endregion

    #region Public interface

    /// <summary>
    /// All public calls do nothing until Init has found an uplink. The path is the logical path as
    /// passed to DataIOBase, not the finalized one.
    /// </summary>
    public static void PushCloudFile(string path, byte[] data) {
        if (CurrentUplink != null) {
            Instance.DoPushToCloud(path, data);
        }
    }

    public static void CopyCloudFile(string from, string to) {
        if (CurrentUplink != null)
        {
            Instance.DoCopyFile(from, to);
        }
    }

    public static void DeleteCloudFile(string path) {
        if (CurrentUplink != null)
        {
            Instance.DoDeleteFile(path);
        }
    }
    
    public static void SyncAllFiles() {
        if (CurrentUplink != null)
        {
            Instance.DoSyncAllFiles();
        }
    }

    /// <summary>
    /// Asks the uplink directly, outside the job queue. It is false when there is no uplink.
    /// </summary>
    public static bool QuotaExceeded {
        get {
            if (CurrentUplink != null)
            {
                return Instance.DoCheckQuotaExceeded();
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// With no uplink nothing can be pending, so this reports true.
    /// </summary>
    public static bool IsReady
    {
        get {
            if (CurrentUplink != null)
            {
                return Instance.CheckIfReady();
            }
            else
            {
                return true;
            }
        }
    }
    #endregion

    #region Static class

    private static Clouder Instance {
        get {
            return savedInstance;
        }
    }

    /// <summary>
    /// Runs only once, even when no uplink is found. The component is created only with an uplink,
    /// so Instance stays null otherwise; the public calls check CurrentUplink first for that
    /// reason.
    /// </summary>
    public static void Init() {
        if (!IsInited)
        {
            IsInited = true;
            CurrentUplink = GetUplink();

            if (CurrentUplink != null)
            {
                savedInstance = SystemRoot.FindOrMakeSystemObject<Clouder>("Clouder", false);
            }
        }
    }

    /// <summary>
    /// Calls the static Create of the class named by the platform info. A null result leaves cloud
    /// mirroring off.
    /// </summary>
    private static IUplink GetUplink() {
        return Utility.CallCreateMethod<IUplink>(PlatformInfo.Current.ClouderClassName, "Create", null);
    }
    
    #endregion
}
