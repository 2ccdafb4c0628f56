/*
 * Swaps the main texture of one material on a renderer based on integer variables read from an
 * ExprVarHolder or, if none is set, from an Entity. On enable it subscribes to whichever source is
 * set and applies every Data entry once from the current values. Later changes go through
 * VarChanged, which writes to a private clone of _matAffect. The clone is placed into the
 * renderer's shared material slots on first use and destroyed with the component.
 */
using UnityEngine;

public class GraphicsVarChanger : MonoBehaviour
{
	[System.Serializable]
	public class Value
	{
		public int value;
		public Texture2D newTex;

		public bool Apply(Material mat)
		{
			if (newTex != null)
			{
				mat.mainTexture = newTex;
				return true;
			}
			return false;
		}
	};
	[System.Serializable]
	public class Data
	{
		public string varName;
		public Value[] values;
	
		/// <summary>
		/// Searches from the end, so if several entries share a value, the last one wins. Returns
		/// false when no entry matches or the match has no texture. The caller then treats false as
		/// "restore the original".
		/// </summary>
		public bool Update(int value, Material mat)
		{
			for (int i = values.Length-1; i >= 0; i--)
			{
				if (values[i].value == value)
				{
					return values[i].Apply(mat);
				}
			}
			return false;
		}
	};

	[SerializeField]
	private ExprVarHolder _holder;
	[SerializeField]
	private Entity _entity;
	[SerializeField]
	private Renderer _renderer;
	[SerializeField]
	private Material _matAffect;
	[SerializeField]
	private Data[] _data;

	private Material mat;

	/// <summary>
	/// Builds the clone lazily and only once. If no slot holds _matAffect, mat stays null and the
	/// search runs again on the next call.
	/// </summary>
	private Material GetMaterial()
	{
		if (mat == null)
		{
			//Create a copy of the material
			Material[] mats = _renderer.sharedMaterials;
			for (int i = mats.Length-1; i >= 0; i--)
			{
				if (mats[i] == _matAffect)
				{
					if (mat == null)
					{
						mat = new Material(_matAffect);
					}
					// Every slot that uses _matAffect gets the same clone, so one texture change
					// affects all of them.
					mats[i] = mat;
				}
			}
			// The edited array has to be assigned back for the renderer to use the clone.
			_renderer.sharedMaterials = mats;
		}
		return mat;
	}
	private void VarChanged(string key, int value)
	{
		for (int i = _data.Length-1; i >= 0; i--)
		{
			if (_data[i].varName == key)
			{
				// Example: values {1 → texA, 2 → no texture}. A value of 1 sets texA. A value of 2
				// or 5 makes Update return false, so the clone is refilled from _matAffect, which
				// brings back its original texture.
				if (!_data[i].Update(value, GetMaterial()))
				{
					mat.CopyPropertiesFromMaterial(_matAffect);
				}
				// Only the last Data entry whose varName matches the key is used.
				break;
			}
		}
	}
	private void HolderVarChanged(ExprVarHolder holder, string key, int value)
	{
		VarChanged(key, value);
	}
	private void EntityVarChanged(Entity entity, string key, int value)
	{
		VarChanged(key, value);
	}

	private void OnEnable()
	{
		// The holder takes precedence. When both are set, entity events are ignored.
		if (_holder != null)
		{
			_holder.OnVarChange += HolderVarChanged;
			for (int i = _data.Length-1; i >= 0; i--)
			{
				_data[i].Update(_holder.GetValue(_data[i].varName), GetMaterial());
			}
		}
		else if (_entity != null)
		{
			_entity.LocalEvents.VarSetListener += EntityVarChanged;
			for (int i = _data.Length-1; i >= 0; i--)
			{
				_data[i].Update(_entity.GetStateVariable(_data[i].varName), GetMaterial());
			}
		}
	}
	private void OnDisable()
	{
		// Follows the same holder-first choice as OnEnable, so the handler removed here is the one
		// that was added.
		if (_holder != null)
		{
			_holder.OnVarChange -= HolderVarChanged;
		}
		else if (_entity != null)
		{
			_entity.LocalEvents.VarSetListener -= EntityVarChanged;
		}
	}
	private void OnDestroy()
	{
		// Materials created with new are not released along with the component, so the clone is
		// destroyed here.
		if (mat != null)
		{
			Destroy(mat);
		}
	}
}
