/*
 * Routes save-file reads, writes, copies and deletes through one platform-chosen backend and
 * mirrors each change to cloud storage. DataFileIO builds that backend once, either by calling a
 * static "Create" on the platform's filesystem class name with an IDataIO and FilesystemData, or
 * as BasicFileDataIO, and gives it the AnyIO interpreter. DataIOBase turns RealDataSaver.Data into
 * bytes through the interpreter and passes FinalizePath-ed paths to the subclass's Do* hooks. It
 * then queues the same operation on Clouder with the unfinalized path. AnyIO writes in the
 * platform's preferred format but reads either format by probing for binary first.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class DataIOBase {
    public delegate void OnWriteDoneFunc(bool success);
    public delegate void OnReadDoneFunc(bool success, RealDataSaver.Data data);
    public delegate void OnRawReadDoneFunc(bool success, byte[] data);

    public class SaveFileData {
        public string path;
        public string name;
        public System.DateTime timestamp;
        public string thumbPath;

        public SaveFileData(string path, string name, System.DateTime timestamp) {
            this.path = path;
            this.name = name;
            this.timestamp = timestamp;
        }
    }

    /// <summary>
    /// Converts between RealDataSaver.Data and bytes, so subclasses only move raw bytes and never
    /// deal with the save format.
    /// </summary>
    private IDataIO interpreter;

    public abstract bool Threadable { get;}

    public abstract bool CanCreateFiles { get; }

    public abstract string GetSaverDirectory();

    /// <summary>
    /// Maps a caller's save path to the backend's storage location; the public methods apply it
    /// before each Do* hook but send the original path to Clouder.
    /// </summary>
    public abstract string FinalizePath(string path);

    public abstract List<SaveFileData> GetAvailableSavers(string pattern);

    public abstract string GetFreeSaverPath(string pattern);

    protected abstract void DoWriteFile(string path, byte[] data);

    protected abstract byte[] DoReadData(string path);

    protected abstract void DoCopyFile(string from, string to);

    protected abstract void DoDeleteFile(string path);

    protected abstract bool DoFileExists(string path);

    protected DataIOBase(IDataIO io) {
        this.interpreter = io;
    }

    public virtual bool IsReady {
        get {
            return true;
        }
    }

    public bool FileExists(string path) {
        return DoFileExists(FinalizePath(path));
    }
    
    public void WriteFile(string path, RealDataSaver.Data data) {
        WriteRawFile(path, interpreter.WriteData(data));
    }

    /// <summary>
    /// The local write happens first, then a cloud push is queued; Clouder ignores the push when no
    /// uplink was created, so local saving works on its own.
    /// </summary>
    public void WriteRawFile(string path, byte[] data) {
        DoWriteFile(FinalizePath(path), data);
        Clouder.PushCloudFile(path, data);
    }

    /// <summary>
    /// Returns null both when DoReadData yields no bytes and when the interpreter doesn't recognise
    /// them; DataSaverData.LoadData then keeps its current values.
    /// </summary>
    public RealDataSaver.Data ReadFile(string path) {
        byte[] data = ReadRawFile(path);

        if (data != null && interpreter.CanRead(data)) {
            return interpreter.ReadData(data);
        } else {
            return null;
        }
    }

    /// <summary>
    /// Same checks as ReadFile, but it reads only the save name and returns string.Empty instead of
    /// null.
    /// </summary>
    public string ReadSaveName(string path) {
        byte[] data = ReadRawFile(path);

        if (data != null && interpreter.CanRead(data)) {
            return interpreter.ReadSaveName(data);
        }
        else {
            return string.Empty;
        }
    }

    public byte[] ReadRawFile(string path) {
        return DoReadData(FinalizePath(path));
    }

    public void CopyFile(string from, string to) {
        DoCopyFile(FinalizePath(from), FinalizePath(to));
        Clouder.CopyCloudFile(from, to);
    }

    /// <summary>
    /// Copies a save and, if it exists, its thumbnail; e.g. "file_2.id" to "file_5.id" also copies
    /// "file_2.png" to "file_5.png".
    /// </summary>
    public void CopySaver(string from, string to) {
        CopyFile(from, to);

        string thumbFrom = DataSaverData.MakeThumbnailPath(from);

        if (FileExists(thumbFrom)) {
            CopyFile(thumbFrom, DataSaverData.MakeThumbnailPath(to));
        }
    }

    public void DeleteFile(string path) {
        DoDeleteFile(FinalizePath(path));
        Clouder.DeleteCloudFile(path);
    }
}

public static class DataFileIO {
    private static DataIOBase current;
    
    private static DataIOBase GetCurrentPlatformIO(IDataIO io) {
        FilesystemData data = PlatformInfo.Current.FilesystemData;

        // Platforms without filesystem settings get a fresh default FilesystemData, so the backend
        // never receives null settings.
        if (data == null) {
            data = ScriptableObject.CreateInstance<FilesystemData>();
        }

        string ioClass = PlatformInfo.Current.FilesystemClassName;

        // The argument order (interpreter, settings) must match the target class's static Create;
        // an empty class name or a null result falls back to BasicFileDataIO.
        if (!string.IsNullOrEmpty(ioClass)) {
            object[] args = new object[] {
                    io,
                    data
            };

            DataIOBase baseIO = Utility.CallCreateMethod<DataIOBase>(ioClass, "Create", args);
            
            if (baseIO != null)
            {
                return baseIO;
            }
        }

        return new BasicFileDataIO(io, data);
    }

    public static void Init() {
        // Builds the backend once; later calls keep the first instance.
        if (current == null)
        {
            current = GetCurrentPlatformIO(new AnyIO());
        }
    }
    
    public static DataIOBase GetCurrentIO() {
        if (current == null) {
            Init();
        }

        return current;
    }

    private class BinaryIO : IDataIO {
        byte[] IDataIO.WriteData(RealDataSaver.Data data) {
            return DataFileBinaryWriter.Write(data);
        }

        bool IDataIO.CanRead(byte[] data) {
            return DataFileBinaryReader.CanRead(data);
        }

        string IDataIO.ReadSaveName(byte[] data) {
            return DataFileBinaryReader.ReadSaveName(data);
        }

        RealDataSaver.Data IDataIO.ReadData(byte[] data) {
            return DataFileBinaryReader.Read(data);
        }
    }

    private class TextIO : IDataIO {
        byte[] IDataIO.WriteData(RealDataSaver.Data data) {
            return DataFileWriter.Write(data);
        }

        bool IDataIO.CanRead(byte[] data) {
            return DataFileReader.CanRead(data);
        }

        string IDataIO.ReadSaveName(byte[] data) {
            return DataFileReader.ReadSaveName(data);
        }
        
        RealDataSaver.Data IDataIO.ReadData(byte[] data) {
            return DataFileReader.Read(data);
        }
    }

    /// <summary>
    /// The write format is chosen once, from PlatformInfo at construction; reading doesn't depend
    /// on that choice.
    /// </summary>
    private class AnyIO : IDataIO {
        private IDataIO preferred;
        private IDataIO binaryIO = new BinaryIO();
        private IDataIO textIO = new TextIO();

        public AnyIO() {
            if (PlatformInfo.Current.FileSaveMode == PerPlatformData.SaveMode.Binary) {
                preferred = binaryIO;
            } else {
                preferred = textIO;
            }
        }

        byte[] IDataIO.WriteData(RealDataSaver.Data data) {
            return preferred.WriteData(data);
        }

        string IDataIO.ReadSaveName(byte[] data) {
            // Binary is probed first, and anything that fails that check goes to the text reader
            // without a text check, so callers should test CanRead first, as DataIOBase does.
            if (binaryIO.CanRead(data)) {
                return binaryIO.ReadSaveName(data);
            }

            return textIO.ReadSaveName(data);
        }

        RealDataSaver.Data IDataIO.ReadData(byte[] data) {
            if (binaryIO.CanRead(data)) {
                return binaryIO.ReadData(data);
            }

            return textIO.ReadData(data);
        }

        bool IDataIO.CanRead(byte[] data) {
            return (binaryIO.CanRead(data) || textIO.CanRead(data));
        }
    }
}
