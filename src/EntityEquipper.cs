/*
 * Equips or unequips items on the owner's EntityEquipable based on integer state variables listed
 * in a data asset. Changes arrive through the local variable listener. When _updateOnActivate is
 * set, every listed variable is also applied once on activation. When save data is read, the
 * stored values from the "vars" section are applied.
 */
using UnityEngine;
 
[AddComponentMenu("Ittle 2/Entity/Variable equipper")]
public class EntityEquipper : EntityComponent
{
	[SerializeField]
	private EntityEquipperData _data;

	[SerializeField]
	private bool _updateOnActivate;

	private EntityEquipable equippable;

	protected override void DoEnable (Entity owner)
	{
		equippable = owner.GetOrAddEntityComponent<EntityEquipable>();
	}

	protected override void DoActivate ()
	{
		owner.LocalEvents.VarSetListener += VarUpdated;
		if(_updateOnActivate)
		{
			foreach(var varName in _data.GetDataNames())
			{
				VarUpdated(owner, varName, owner.GetStateVariable(varName));
			}
		}
	}

	protected override void DoDeactivate ()
	{
		owner.LocalEvents.VarSetListener -= VarUpdated;
	}

	protected override void DoReadSaveData (IDataSaver local, IDataSaver level)
	{
		// Only variables present in the saved section are applied; absent ones leave the current
		// equipment alone.
		IDataSaver vars = local.GetLocalSaver("vars");
		foreach(var varName in _data.GetDataNames())
		{
			if(vars.HasData(varName))
			{
				UpdateEquip(varName, vars.LoadInt(varName));
			}
		}
	}

	private void UpdateEquip (string varName, int value)
	{
		var equip = _data.GetEquipForVar(varName, value);
		if(equip == null)
		{
			// No equip for this value unequips by tag using the variable name. This removes only
			// an item whose equip tag equals that name.
			equippable.UnequipItem(varName);
		}
		else
		{
			equippable.EquipItem(equip);
		}
	}

	private void VarUpdated (Entity ent, string varName, int value)
	{
		if(_data.HasDataForVar(varName))
		{
			UpdateEquip(varName, value);
		}
	}
}
