/*
 * Trigger area that pushes its configured effects onto each MoveEffectObject that enters it, and
 * pops them again on exit or when the area is disabled. The area itself is the tag for every push
 * and pop. currentCols records each collider seen, so repeated stay events push only once and exit
 * knows which object to pop from.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveEffectArea : MonoBehaviour, IBC_CollisionEventListener, IBC_TriggerStayListener, IBC_TriggerExitListener, IColliderDependent, IColliderMergeCheck {
	[SerializeField] BaseQuickEffect _effect;
	[SerializeField] BaseQuickEffect _constantEffect;
	[SerializeField] BaseEffect _contEffect;

	[SerializeField] Vector3 _effectOffset = Vector3.zero;
	[SerializeField] Vector3 _constantEffectOffset = Vector3.zero;

	BC_Collider betterCollider;

	Dictionary<BC_Collider, MoveEffectObject> currentCols = new Dictionary<BC_Collider, MoveEffectObject>();

	void IBC_TriggerStayListener.OnTriggerStay(BC_TriggerData col) {
		if(!currentCols.ContainsKey(col.collider)) {
			GotCollider(col.collider);
		}
	}
	void IBC_TriggerExitListener.OnTriggerExit(BC_TriggerData col) {
		if(currentCols.ContainsKey(col.collider)) {
			LostCollider(col.collider);
		}
	}

	/// <summary>
	/// Two areas may merge only when their move and continuous effects match; colliders without a
	/// MoveEffectArea always may.
	/// </summary>
	bool IColliderMergeCheck.CanMerge(ColliderReference b) {
		MoveEffectArea c = b.GetComponent<MoveEffectArea>();
		if(c != null) {
			return c._effect == _effect && c._contEffect == _contEffect;
		}
		return true;
	}

	void Awake() {
		betterCollider = PhysicsUtility.RegisterColliderEvents(gameObject, this);
	}

	/// <summary>
	/// All three pops run without checking which effects are set, because popping a tag that was
	/// never pushed removes nothing.
	/// </summary>
	void OnDisable() {
		if(currentCols.Count > 0) {
			foreach(var col in currentCols) {
				MoveEffectObject ob = col.Value;
				if(ob != null) {
					ob.PopMoveEffect(this);
					ob.PopConstantEffect(this);
					ob.PopContEffect(this);
				}
			}
		}
		currentCols.Clear();
	}

	void OnDestroy() {
		if(betterCollider != null) {
			betterCollider.UnregisterEventListener(this);
		}
	}

	void GotCollider(BC_Collider col) {
		MoveEffectObject ob = col.GetComponentInChildren<MoveEffectObject>();
		if(ob != null) {
			if(_effect != null) {
				ob.PushMoveEffect(this, _effect, _effectOffset);
			}
			if(_constantEffect != null) {
				ob.PushContantEffect(this, _constantEffect, _constantEffectOffset);
			}
			if(_contEffect != null) {
				ob.PushContEffect(this, _contEffect);
			}
		}
		// Colliders without a MoveEffectObject are still recorded, with a null value, so later
		// stay events do not search for one again.
		currentCols.Add(col, ob);
	}

	void LostCollider(BC_Collider col) {
		// Only reached when the key exists, since the exit handler checks ContainsKey first.
		MoveEffectObject ob = currentCols[col];
		if(ob != null) {
			if(_effect != null) {
				ob.PopMoveEffect(this);
			}
			if(_constantEffect != null) {
				ob.PopConstantEffect(this);
			}
			if(_contEffect != null) {
				ob.PopContEffect(this);
			}
		}
		currentCols.Remove(col);
	}
}
