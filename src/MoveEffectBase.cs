/*
 * Keeps a static list of enabled bases. The one with the highest _basePrio supplies the
 * environment effects that MoveEffectObject falls back to when nothing has been pushed onto it.
 * GetCurrentBase copies that base's effects and offsets out, or returns false with null effects
 * and zero offsets when no base is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveEffectBase : MonoBehaviour {
	[SerializeField] int _basePrio;

	[SerializeField] BaseQuickEffect _effect;
	[SerializeField] BaseQuickEffect _constantEffect;
	[SerializeField] BaseEffect _contEffect;

	[SerializeField] Vector3 _effectOffset = Vector3.zero;
	[SerializeField] Vector3 _constantEffectOffset = Vector3.zero;

	static List<MoveEffectBase> allEffects = new List<MoveEffectBase>();

	void OnEnable() {
		// The Contains check keeps a base from being listed twice.
		if(!allEffects.Contains(this)) {
			allEffects.Add(this);
		}
	}
	void OnDisable() {
		allEffects.Remove(this);
	}

	void Apply(MoveEffectObject effObj) {
		if(_effect != null) {
			effObj.PushMoveEffect(this, _effect, _effectOffset);
		}
		if(_constantEffect != null) {
			effObj.PushContantEffect(this, _constantEffect, _constantEffectOffset);
		}
		if(_contEffect != null) {
			effObj.PushContEffect(this, _contEffect);
		}
	}
	void Unapply(MoveEffectObject effObj) {
		if(_effect != null) {
			effObj.PopMoveEffect(this);
		}
		if(_constantEffect != null) {
			effObj.PopConstantEffect(this);
		}
		if(_contEffect != null) {
			effObj.PopContEffect(this);
		}
	}

	/// <summary>
	/// A strictly higher priority is needed to replace the current pick, so ties keep the earlier
	/// entry, e.g. priorities 3, 5, 5 pick the one at index 1. The starting 0 is overwritten by the
	/// first entry, so negative priorities still work.
	/// </summary>
	static MoveEffectBase GetTop() {
		MoveEffectBase currTop = null;
		int currPrio = 0;
		if(allEffects.Count > 0) {
			currTop = allEffects[0];
			currPrio = currTop._basePrio;
		}
		for(int i = 1; i < allEffects.Count; ++i) {
			int prio = allEffects[i]._basePrio;
			if(prio > currPrio) {
				currPrio = prio;
				currTop = allEffects[i];
			}
		}
		return currTop;
	}

	public static bool GetCurrentBase(out BaseQuickEffect eff, out Vector3 offset,
			out BaseQuickEffect constEff, out Vector3 constOff, out BaseEffect contEff) {
		MoveEffectBase top = GetTop();
		if(top != null) {
			eff = top._effect;
			offset = top._effectOffset;
			constEff = top._constantEffect;
			constOff = top._constantEffectOffset;
			contEff = top._contEffect;
			return true;
		}
		eff = null;
		offset = Vector3.zero;
		constEff = null;
		constOff = Vector3.zero;
		contEff = null;
		return false;
	}
}
