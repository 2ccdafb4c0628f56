using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on an entity that kills others and decides what their deaths drop. Transformers (such as
/// statuses) registered on it may cancel a drop, force one from the victim's super table, or turn
/// the dropped item into another; they are asked in order of descending Priority.
/// </summary>
public class EntityDropHandler : EntityComponent {
    public interface IDropTransformer {
        int Priority { get; }
        bool CancelDrop(EntityDropHandler handler, EntityDroppable droppable);
        bool ForceDrop(EntityDropHandler handler, EntityDroppable droppable);
        ItemBase Transform(ItemBase item, EntityDropHandler handler, EntityDroppable droppable);
    }

    private List<IDropTransformer> transformers = new List<IDropTransformer>();

    /// <summary>
    /// Equal priorities keep the order they were added in.
    /// </summary>
    public void AddDropTransformer(IDropTransformer transformer) {
        int prio = transformer.Priority;
        for (int i = 0; i < transformers.Count; ++i) {
            if (transformers[i].Priority < prio) {
                transformers.Insert(i, transformer);
                return;
            }
        }
        transformers.Add(transformer);
    }

    public void RemoveDropTransformer(IDropTransformer transformer) {
        transformers.Remove(transformer);
    }

    /// <summary>
    /// The first transformer that cancels or forces decides; a forced drop comes from the super
    /// table and always gives an item. Every transformer then may change the item.
    /// </summary>
    public ItemBase HandleItemDrop(EntityDroppable droppable) {
        bool force = false;
        for (int i = 0; i < transformers.Count; ++i) {
            if (transformers[i].CancelDrop(this, droppable)) {
                return null;
            }
            if (transformers[i].ForceDrop(this, droppable)) {
                force = true;
                break;
            }
        }
        DropTable table = force ? droppable.SuperTable : droppable.MainTable;
        ItemBase item = table != null ? droppable.AdvanceTable(table, owner.DropContext, force) : null;
        for (int i = 0; i < transformers.Count; ++i) {
            item = transformers[i].Transform(item, this, droppable);
        }
        return item;
    }
}
