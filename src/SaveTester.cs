/*
 * Ticking _testLoad or _testSave resolves _savePath through _saver into a saver and a name, then
 * logs the stored value or saves _value under that name.
 */
using UnityEngine;

public class SaveTester : MonoBehaviour {
    [SerializeField]
    SaverOwner _saver;
    [SerializeField]
    string _savePath, _value;
    [SerializeField]
    bool _testLoad, _testSave;

    // Update is called once per frame
    void Update() {
        if (_testLoad) {
            _testLoad = false;
            IDataSaver saver = _saver.GetSaverAndName(_savePath, out string name, true);
            if (saver != null) {
                // Loading logs one of three outcomes: no saver for the path, a saver with no data
                // under the name, or the loaded value.
                if (saver.HasData(name)) {
                    Debug.Log(_savePath + " = " + saver.LoadData(name));
                }
                else {
                    Debug.Log("No data at " + _savePath);
                }
            }
            else {
                Debug.Log("No saver at " + _savePath);
            }
        }
        if (_testSave) {
            _testSave = false;
            IDataSaver saver = _saver.GetSaverAndName(_savePath, out string name, false);
            saver.SaveData(name, _value);
            Debug.Log("Saved " + _value + " at " + _savePath);
        }
    }
}
