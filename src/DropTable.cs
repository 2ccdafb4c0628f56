/*
 * Asset listing items to drop, with a flag telling callers whether to randomize; the index for
 * each draw comes from a DropTableContext.
 */
using UnityEngine;

[PersistentScriptableObject]
public class DropTable : ScriptableObject
{
    [SerializeField]
    private ItemBase[] _items;
    [SerializeField]
    private bool _randomize;

    public bool IsEmpty
    {
        get
        {
            // True when the array is missing, empty or holds only null slots; one non-null item
            // among nulls makes the table non-empty.
            if (_items == null || _items.Length == 0) return true;
            for (int i = 0; i < _items.Length; ++i)
            {
                if (_items[i] != null) return false;
            }
            return true;
        }
    }

    public int NumItems
    {
        get
        {
            return _items.Length;
        }
    }

    public bool Randomize
    {
        get
        {
            return _randomize;
        }
    }

    /// <summary>
    /// Asks the context for this table's next index and returns the item there; an index outside
    /// the array yields null, as does a null slot.
    /// </summary>
    public ItemBase GetNextItem(DropTableContext context)
    {
        int pos = context.NextPositionForTable(this);
        if (pos >= 0 && pos < _items.Length)
        {
            return _items[pos];
        }
        return null;
    }
}
