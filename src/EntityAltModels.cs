/*
 * Swaps the owner's render mesh according to the integer state variable named by _listenVar. The
 * swap happens both when that variable changes and when save data is read. The value is looked up
 * in the data asset, and a missing match or missing asset restores the default mesh. Status and
 * equipment graphics are refreshed only when the graphics report that the mesh actually changed.
 */
using UnityEngine;
 
public class EntityAltModels : EntityComponent
{
	[System.Serializable]
	public class AltMesh
	{
		public string name;
		public Mesh mesh;
		public Material[] mats;
		public EntityGraphics.GfxData data;
	}

	[SerializeField]
	private EntityAltModelsData _data;

	[SerializeField]
	private EntityStatusable _statusable;

	[SerializeField]
	private EntityEquipable _equippable;

	[SerializeField]
	private string _listenVar;

	protected override void DoActivate ()
	{
		owner.LocalEvents.VarSetListener += SetVar;
	}

	protected override void DoDeactivate ()
	{
		owner.LocalEvents.VarSetListener -= SetVar;
	}

	protected override void DoReadSaveData (IDataSaver local, IDataSaver level)
	{
		if(owner.HasStateVariable(_listenVar))
		{
			// Applies the already stored value on load, through the same path as a change event.
			SetVar(owner, _listenVar, owner.GetStateVariable(_listenVar));
		}
	}

	private AltMesh GetAlt(string name)
	{
		if(_data != null)
		{
			return _data.GetMeshByName(name);
		}

		return null;
	}

	private AltMesh GetAlt(int value)
	{
		if(_data != null)
		{
			return _data.GetMeshForValue(value);
		}

		return null;
	}

	private void DoApply (AltMesh alt)
	{
		var usable = owner.RealGraphics;
		if(usable != null)
		{
			bool changed;
			if(alt != null)
			{
				changed = usable.SetMesh(alt.mesh, alt.mats, alt.data);
			}
			else
			{
				// A null alternate means no match for this value, so the default mesh comes back.
				changed = usable.ResetMesh();
			}

			if(changed)
			{
				if(_statusable != null)
				{
					_statusable.RefreshStatusGfx();
				}
				if(_equippable != null)
				{
					_equippable.RefreshStatusGfx();
				}
			}
		}
	}

	private void SetVar (Entity ent, string var, int value)
	{
		if(var == _listenVar)
		{
			DoApply(GetAlt(value));
		}
	}
}
