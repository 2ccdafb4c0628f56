/*
 * Tracks the equipment applied to an entity, each paired with the Status that its EquipType
 * returned on Apply. Each update ticks every status and drops those whose Update returns true.
 * Equipping a type that has a non-empty tag first removes the item already holding that tag, so
 * each such tag has at most one entry. Deactivation stops all statuses and discards the list, and
 * activation applies the start equips again.
 */
using UnityEngine;
using System.Collections.Generic;
 
[AddComponentMenu("Ittle 2/Entity/Equipable")]
public class EntityEquipable : EntityComponent, IBaseUpdateable, IUpdatable
{
	public class EquippedData
	{
		public EquipType type;
		public Status status;
	}

	[SerializeField]
	private EquipType[] _startEquips;

	private List<EquippedData> currentEquips;

	void IUpdatable.UpdateObject ()
	{
		if(currentEquips != null)
		{
			var dT = Time.deltaTime;
			// Iterates backwards so RemoveAt doesn't shift unvisited entries.
			for(int i=currentEquips.Count-1; i>=0; i--)
			{
				var status = currentEquips[i].status;
				if(status.Update(dT))
				{
					currentEquips.RemoveAt(i);
				}
			}
		}
	}

	protected override void DoActivate ()
	{
		if(_startEquips != null)
		{
			for(int i=0; i<_startEquips.Length; i++)
			{
				EquipItem(_startEquips[i]);
			}
		}
	}

	protected override void DoDeactivate ()
	{
		if(currentEquips != null)
		{
			for(int i=currentEquips.Count-1; i>=0; i--)
			{
				currentEquips[i].status.Stop(true);
			}
			currentEquips.Clear();
			currentEquips = null;
		}
	}

	private EquippedData DataForTag (string tag)
	{
		if(currentEquips != null)
		{
			// Searches from the newest entry, returning the most recently added match.
			for(int i=currentEquips.Count-1; i>=0; i--)
			{
				if(currentEquips[i].type.EquipTag == tag)
				{
					return currentEquips[i];
				}
			}
		}

		return null;
	}

	private EquippedData DataForEquip (EquipType type)
	{
		if(currentEquips != null)
		{
			for(int i=currentEquips.Count-1; i>=0; i--)
			{
				if(currentEquips[i].type == type)
				{
					return currentEquips[i];
				}
			}
		}

		return null;
	}

	public void EquipItem (EquipType equip)
	{
		if(equip == null)
		{
			Debug.LogWarning("Attempt to equip null equip");
			return;
		}
		else if(HasEquip(equip))
		{
			return;
		}

		if(currentEquips == null)
		{
			currentEquips = new List<EquippedData>();
		}

		if(!string.IsNullOrEmpty(equip.EquipTag))
		{
			// The item currently holding this tag is stopped and removed before the new one is
			// applied.
			Unequip(DataForTag(equip.EquipTag));
		}

		var data = new EquippedData();
		data.type = equip;
		// The status returned by Apply is what gets updated, stopped and refreshed later.
		data.status = equip.Apply(owner);

		currentEquips.Add(data);
	}

	private void Unequip (EquippedData data)
	{
		if(data != null)
		{
			data.status.Stop(false);
			currentEquips.Remove(data);
		}
	}

	public void UnequipItem (EquipType equip)
	{
		Unequip(DataForEquip(equip));
	}

	public void UnequipItem (string tag)
	{
		Unequip(DataForTag(tag));
	}

	public bool HasEquip (string tag)
	{
		return DataForTag(tag) != null;
	}

	public bool HasEquip (EquipType equip)
	{
		return DataForEquip(equip) != null;
	}

	public void RefreshStatusGfx ()
	{
		if(currentEquips != null)
		{
			for(int i=currentEquips.Count-1; i>=0; i--)
			{
				currentEquips[i].status.RefreshGfx();
			}
		}
	}
}
