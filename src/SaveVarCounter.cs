/*
 * Counts how many listed save variables are set and picks an unset one to hand out next. The
 * variables come from per-group lists and a global list, all read through the saver at _path.
 * GetValue answers two configured keys with the current and target counts, and SetValue does
 * nothing. GetFreeItem prefers the caller's group, then groups flagged in the saver at _checkPath,
 * then any group, then the global list.
 */
using UnityEngine;

public class SaveVarCounter : ExprVarHolderBase {
  [System.Serializable]
  public class PerStringData {
    public string varName;
    public string[] altNames;
    public string[] vars;
  }

  [SerializeField]
  private SaverOwner _saver;
  [SerializeField]
  private string _path;
  [SerializeField]
  private string _checkPath;
  [SerializeField]
  private PerStringData[] _data;
  [SerializeField]
  private string[] _globalVars;
  [SerializeField]
  private string _countName;
  [SerializeField]
  private string _targetName;

  /// <summary>
  /// Totals every listed variable, so a name listed twice counts twice.
  /// </summary>
  private int GetTargetCount() {
    int c = _globalVars.Length;
    for(int i = 0; i < _data.Length; ++i) {
      c += _data[i].vars.Length;
    }
    return c;
  }
  private static bool Contains(string[] data, string value) {
    return (System.Array.IndexOf(data, value) != -1);
  }
  /// <summary>
  /// Counts only vars present among the saver's keys whose loaded value is non-empty; a key holding
  /// an empty string does not count.
  /// </summary>
  private static int CountMatches(string[] keys, string[] vars, IDataSaver saver) {
    int count = 0;
    for(int i = 0; i < vars.Length; ++i) {
      string strName = vars[i];
      if(Contains(keys, strName)) {
        var data = saver.LoadData(strName);
        if(!string.IsNullOrEmpty(data)) {
          ++count;
        }
      }
    }
    return count;
  }

  private int GetCurrentCount() {
    IDataSaver fileSaver = _saver.GetSaver(_path, true);
    // Without a saver the count is 0.
    if(fileSaver == null) return 0;

    string[] keys = fileSaver.GetAllDataKeys();
    int count = CountMatches(keys, _globalVars, fileSaver);
    for(int i = 0; i < _data.Length; ++i) {
      count += CountMatches(keys, _data[i].vars, fileSaver);
    }
    return count;
  }
  public override int GetValue(string key) {
    if(key == _countName) return GetCurrentCount();
    if(key == _targetName) return GetTargetCount();
    return 0;
  }
  public override void SetValue(string key, int value) { }

  /// <summary>
  /// Counts the vars for which HasData is false.
  /// </summary>
  private static int CountFreeItems(string[] vars, IDataSaver saver) {
    int count = 0;
    for(int i = 0; i < vars.Length; ++i) {
      var data = saver.HasData(vars[i]);
      if(!data) {
        ++count;
      }
    }
    return count;
  }
  /// <summary>
  /// Picks uniformly among the free vars. Random.Range(int,int) excludes its max, so with 3 free it
  /// returns 0–2, and the loop skips that many free entries; a draw of 1 returns the second free
  /// name.
  /// </summary>
  private static string GetFreeItem(string[] vars, IDataSaver saver) {
    int interestingItems = CountFreeItems(vars, saver);
    if(interestingItems == 0) return null;

    interestingItems = Random.Range(0, interestingItems);
    for(int i = 0; i < vars.Length; ++i) {
      string strName = vars[i];
      var data = saver.HasData(strName);
      if(!data) {
        if(interestingItems-- <= 0) {
          return strName;
        }
      }
    }
    return null;
  }

  public string GetFreeItem(string current) {
    IDataSaver fileSaver = _saver.GetSaver(_path, true);
    if(fileSaver == null) return null;

    for(int i = 0; i < _data.Length; ++i) {
      var perData = _data[i];
      // A group matches by varName or any altName; if it has nothing free, the search continues.
      if(perData.varName == current || Contains(perData.altNames, current)) {
        var res = GetFreeItem(perData.vars, fileSaver);
        if(!string.IsNullOrEmpty(res)) return res;
      }
    }

    // Each group index appears once, in the order Shuffle leaves, and both passes below use that
    // order.
    int[] indices = new int[_data.Length];
    for(int i = 0; i < indices.Length; ++i) indices[i] = i;
    indices.Shuffle();

    var checkSaver = _saver.GetSaver(_checkPath, true);
    if(checkSaver != null) {
      for(int i = 0; i < indices.Length; ++i) {
        var perData = _data[indices[i]];
        // Groups whose varName has a local saver under _checkPath are tried before the rest.
        if(checkSaver.HasLocalSaver(perData.varName)) {
          var res = GetFreeItem(perData.vars, fileSaver);
          if(!string.IsNullOrEmpty(res)) return res;
        }
      }
    }

    // Fallback over every group, including those already tried, so null results only when no group
    // and no global var is free.
    for(int i = 0; i < indices.Length; ++i) {
      var perData = _data[indices[i]];
      var res = GetFreeItem(perData.vars, fileSaver);
      if(!string.IsNullOrEmpty(res)) return res;
    }

    var gRes = GetFreeItem(_globalVars, fileSaver);
    if(!string.IsNullOrEmpty(gRes)) return gRes;
    return null;
  }
}
