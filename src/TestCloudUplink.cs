/*
 * Simulates a cloud uplink. Each operation starts at once, then waits on a thread-pool thread,
 * logs, and reports through onDone from that thread; Clouder's FinishJob handles that report under
 * a lock.
 */
using System.Threading;

/// <summary>
/// Example uplink. Doesn't actually uploads the files and has delays.
/// </summary>
public class TestCloudUplink : Clouder.IUplink {
    #region IUplink implementation

    bool Clouder.IUplink.PushFile(string path, byte[] data, Clouder.OnDoneFunc onDone) {
        ThreadPool.QueueUserWorkItem(delegate(object obj) {
            Thread.Sleep(500);
            UnityEngine.Debug.Log("pushed "+data.Length+" to "+path);
            onDone(true, null);
        });

        // Returning true marks the job as started; Clouder then keeps it in its active list until
        // onDone fires.
        return true;
    }

    bool Clouder.IUplink.CopyFile(string from, string to, Clouder.OnDoneFunc onDone) {
        ThreadPool.QueueUserWorkItem(delegate(object obj) {
            Thread.Sleep(500);
            UnityEngine.Debug.Log("copied "+from+" to "+to);
            onDone(true, null);
        });

        return true;
    }
    
    bool Clouder.IUplink.DeleteFile(string path, Clouder.OnDoneFunc onDone) {
        ThreadPool.QueueUserWorkItem(delegate(object obj) {
            Thread.Sleep(500);
            UnityEngine.Debug.Log("deleted "+path);
            onDone(true, null);
        });

        return true;
    }

    bool Clouder.IUplink.SyncFiles(Clouder.OnDoneFunc onDone) {
        ThreadPool.QueueUserWorkItem(delegate(object obj) {
            Thread.Sleep(1500);
            UnityEngine.Debug.Log("synced data files");
            // Sync always reports failure, which Clouder's Update logs as a warning.
            onDone(false, "error syncing data files");
        });

        return true;
    }

    bool Clouder.IUplink.CheckQuotaExceeded() {
        return false;
    }
    
    #endregion

    /// <summary>
    /// Parameterless static factory matching the "Create" method that Clouder.GetUplink calls by
    /// class name.
    /// </summary>
    public static Clouder.IUplink Create() {
        return new TestCloudUplink();
    }
}
