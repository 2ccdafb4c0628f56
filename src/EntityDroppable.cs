/*
 * Spawns an item when the owner dies from an entity's hit. The item is chosen by the attacker's
 * drop handler if it has one, otherwise by advancing the main table with the attacker's drop
 * context. A global transformer may then replace the result. The item spawns when the killable's
 * die event fires, or immediately at this transform if there is no killable. Registered affectors,
 * kept in descending priority, can force or prevent a drop, and only the first one can swap
 * tables.
 */
using UnityEngine;
using System.Collections.Generic;
 
[AddComponentMenu("Ittle 2/Entity/Droppable")]
public class EntityDroppable : EntityHitListener
{
	public interface IDropAffector
	{
		int Priority { get; }
		bool ForceDrop (EntityDroppable droppable);
		bool PreventDrop (EntityDroppable droppable);
		DropTable ChangeTable (DropTable wanted, DropTable main, DropTable super, EntityDroppable droppable);
	}

	[SerializeField]
	private DropTable _dropTable;

	[SerializeField]
	private DropTable _superTable;

	private struct State
	{
		public List<IDropAffector> affectors;
	}

	private State state;

	protected override void DoActivate ()
	{
		// Activation clears any registered affectors.
		state = new State();
	}

	private DropTable ChangeTable (DropTable wanted)
	{
		if(state.affectors == null || state.affectors.Count == 0)
		{
			return wanted;
		}

		// Only the highest-priority affector picks the table. The super table falls back to the
		// main one when unset.
		return state.affectors[0].ChangeTable(wanted, _dropTable, _superTable ?? _dropTable, this);
	}

	public DropTable MainTable
	{
		get { return ChangeTable(_dropTable); }
	}

	public DropTable SuperTable
	{
		get { return ChangeTable(_superTable ?? _dropTable); }
	}

	public static ItemBase AdvanceDropTable (DropTable table, DropTableContext context, bool forceDrop)
	{
		var result = table.GetNextItem(context);
		if(forceDrop && !table.IsEmpty)
		{
			// A forced drop keeps drawing until the table yields an item; this is skipped when the
			// table reports itself empty.
			while(result == null)
			{
				result = table.GetNextItem(context);
			}
		}

		return result;
	}

	public ItemBase AdvanceTable (DropTable table, DropTableContext context, bool forceDrop = false)
	{
		if(state.affectors != null)
		{
			// Affectors are checked in priority order. The first one that forces a drop overrides
			// any lower one that would prevent it, while a preventing affector reached first
			// returns no item.
			for(int i=0; i<state.affectors.Count; i++)
			{
				if(state.affectors[i].ForceDrop(this))
				{
					forceDrop = true;
					break;
				}
				else if(state.affectors[i].PreventDrop(this))
				{
					return null;
				}
			}
		}

		return AdvanceDropTable(table, context, forceDrop);
	}

	public override bool HandleHit (ref HitData data, ref HitResult inResult)
	{
		if(inResult.died)
		{
			var hit = data.Attacker as Entity;

			if(hit != null)
			{
				EntityDropHandler drop = hit.GetEntityComponent<EntityDropHandler>();
				ItemBase table;

				if(drop != null)
				{
					table = drop.HandleItemDrop(this);
				}
				else
				{
					table = AdvanceTable(_dropTable, hit.DropContext);
				}

				var special2 = ItemDropTransformer.WeakInstance;
				if(special2 != null)
				{
					table = special2.Transform(table);
				}

				var item = ItemBase.SelectItem(hit, table);

				if(item != null)
				{
					var killable = owner.GetEntityComponent<Killable>();
					if(killable != null)
					{
						// Spawning is deferred to the die event, which supplies the position.
						killable.PushDieEvent(delegate (Vector3 pos) {
							ItemFactory.Instance.GetItem(item, null, pos, true);
						});
					}
					else
					{
						ItemFactory.Instance.GetItem(item, null, transform.position, true);
					}
				}
			}
		}

		return true;
	}

	public void AddAffector (IDropAffector affector)
	{
		if(state.affectors == null)
		{
			state.affectors = new List<IDropAffector>();
		}

		var prio = affector.Priority;
		for(int i=0; i<state.affectors.Count; i++)
		{
			// Inserts before the first lower-priority entry, so equal priorities keep insertion
			// order. With 5 and 3 stored, adding 3 goes to index 2 and adding 4 to index 1.
			if(state.affectors[i].Priority < prio)
			{
				state.affectors.Insert(i, affector);
				return;
			}
		}

		state.affectors.Add(affector);
	}

	public void RemoveAffector (IDropAffector affector)
	{
		if(state.affectors == null)
		{
			return;
		}

		state.affectors.Remove(affector);
	}
}
