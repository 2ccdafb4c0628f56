/*
 * Holds per-platform filesystem settings (a save directory, whether it is absolute, and a file
 * limit) that file backends receive when they are created.
 */
using UnityEngine;

[PersistentScriptableObject]
public class FilesystemData : ScriptableObject {
    [SerializeField]
    private string _saveDir;
    public string SaveDir {
        get {
            return _saveDir;
        }
    }

    [SerializeField]
    private bool _absSaveDir;
    public bool AbsSaveDir {
        get {
            return _absSaveDir;
        }
    }

    [SerializeField]
    private int _maxFiles;
    public int MaxFiles {
        get {
            return _maxFiles;
        }
    }
}
