/*
 * Converts save data to and from bytes, can test whether bytes are readable, and can read just the
 * save name.
 */
using UnityEngine;

public interface IDataIO
{
    byte[] WriteData(RealDataSaver.Data data);
    bool CanRead(byte[] data);
    string ReadSaveName(byte[] data);
    RealDataSaver.Data ReadData(byte[] data);
}
