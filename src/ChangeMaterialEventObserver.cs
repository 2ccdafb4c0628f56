/*
 * Swaps one renderer material to _material on fire or activation, and restores the material
 * captured in Awake on deactivation or reset. RealMat targets the slot at _matIndex, or the
 * renderer's main shared material when _matIndex is negative (the default is -1).
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Material change")]
public class ChangeMaterialEventObserver : RoomEventObserver
{
	[SerializeField] Renderer _renderer;
	[SerializeField] Material _material;
	[SerializeField] bool _fireOnActivate = true;
	[SerializeField] int _matIndex = -1;
	private Material baseMat;

	private Material RealMat
	{
		get { return _matIndex >= 0 ? _renderer.sharedMaterials[_matIndex] : _renderer.sharedMaterial; }
		set
		{
			if (_matIndex >= 0)
			{
				// sharedMaterials hands back an array that must be written back whole for the slot
				// change to take effect.
				Material[] mats = _renderer.sharedMaterials;
				mats[_matIndex] = value;
				_renderer.sharedMaterials = mats;
			}
			else
				_renderer.sharedMaterial = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (_renderer != null)
			baseMat = RealMat;
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate)
	{
		if (!_fireOnActivate)
			return;

		if (activate)
			RealMat = _material;
		else
			RealMat = baseMat;
	}

	protected override void OnReset()
	{
		RealMat = baseMat;
	}

	protected override void OnFire(bool fast)
	{
		RealMat = _material;
	}
}
