/*
 * Puts the target on the mask's lowest layer while the variable matches, and restores the layer
 * saved at enable when it stops matching or on deactivation.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Var listeners/Var listener change layer")]
public class VarListenerChangeLayer : EntityVarListener {
	[SerializeField] GameObject _target;
	[SerializeField] LayerMask _layer;
	private int	oldLayer;

	protected override void DoEnable(Entity owner) {
		oldLayer = _target.layer;
	}
	protected override void DoDeactivate () {
		_target.layer = oldLayer;
	}

	/// <summary>
	/// Lowest set bit wins: mask 8 gives layer 3, and an empty mask gives 0.
	/// </summary>
	private static int GetLayerFromMask(int mask) {
		for (int i = 0; i < 32; i++) {
			if ((mask & (1 << i)) != 0)
				return i;
		}
		return 0;
	}

	protected override void MatchUpdate (Entity ent, string name, bool match) {
		if (match) {
			_target.layer = GetLayerFromMask(_layer.value);
		} else {
			_target.layer = oldLayer;
		}
	}
}
