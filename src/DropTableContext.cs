using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where an entity is in each drop table it draws from, by table name: the table gives its items
/// in order and starts over after the last; a randomized table gives a random slot. The positions
/// are saved with the entity.
/// </summary>
public class DropTableContext {
    private Dictionary<string, int> positions = new Dictionary<string, int>();

    public int NextPositionForTable(DropTable table) {
        int count = table.NumItems;
        if (count <= 0) {
            return -1;
        }
        if (table.Randomize) {
            return Random.Range(0, count);
        }
        int pos;
        positions.TryGetValue(table.name, out pos);
        pos %= count;
        positions[table.name] = (pos + 1) % count;
        return pos;
    }

    public void LoadState(IDataSaver saver) {
        positions.Clear();
        string[] keys = saver.GetAllDataKeys();
        for (int i = 0; i < keys.Length; ++i) {
            positions[keys[i]] = saver.LoadInt(keys[i]);
        }
    }

    public void SaveState(IDataSaver saver) {
        foreach (KeyValuePair<string, int> pair in positions) {
            saver.SaveInt(pair.Key, pair.Value);
        }
    }
}
