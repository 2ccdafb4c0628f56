/*
 * Declares a key-value store for string, bool, int and float values with named nested savers, and
 * write and read operations in two forms: with a DataSaver.OnDoneFunc callback, and without one.
 */
using UnityEngine;

public interface IDataSaver {
	void SaveData(string key, string value);
	void SaveBool(string key, bool value);
	void SaveInt(string key, int value);
	void SaveFloat(string key, float value);

	string LoadData(string key);
	bool LoadBool(string key);
	int LoadInt(string key);
	float LoadFloat(string key);

	string[] GetAllDataKeys();
	string[] GetLocalSaverNames();

	bool HasData(string key);
	bool HasLocalSaver(string name);
	IDataSaver GetLocalSaver(string name);
	/// <summary>
	/// GetLocalSaver and GetEmptyLocalSaver both return an IDataSaver, so nested savers follow this
	/// same contract.
	/// </summary>
	IDataSaver GetEmptyLocalSaver(string name);
	void ClearLocalSaver(string name);
	void ClearValue(string name);

	void SignalWrite(DataSaver.OnDoneFunc onDone);
	void Write();
	void SignalRead(DataSaver.OnDoneFunc onDone);
	void Read();
}
