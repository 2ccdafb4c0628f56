/*
 * Moves an object taken from GeneralObjectFactory from the effect position toward a target over a
 * random duration. The path follows _posCurve plus wobble offsets from each OffsetCurve, whose
 * axis roll and size are randomized once per play. The effect stops, deactivating the object, when
 * time runs out or the object goes inactive.
 */
using UnityEngine;
using System;

public class ObjectMoverEffect : BaseQuickEffect, IUpdatable {

	[Serializable]
	public class OffsetCurve {
		public Vector3 axis;
		public Range randRot;
		public Range randVal;
		public AnimationCurve curve;

		private Vector3 RealAxis {
			get;
			set;
		}
		private float RealVal {
			get;
			set;
		}

		public void SetValues(Vector3 forward) {
			// randRot is read as degrees of roll around the travel direction, so each play tilts
			// the offset axis differently.
			RealAxis = Quaternion.AngleAxis(randRot.randomValue, forward) * axis;
			RealVal = randVal.randomValue;
		}

		public Vector3 GetOffset(float t) {
			return RealAxis * (RealVal * curve.Evaluate(t));
		}
	}

	[SerializeField]
	private Transform _target;
	[SerializeField]
	private string _namedTarget;
	[SerializeField]
	private SimpleObject _object;
	[SerializeField]
	private Range _time;
	[SerializeField]
	private AnimationCurve _posCurve;
	[SerializeField]
	private OffsetCurve[] _curves;

	[SerializeField]
	private Vector3 _startOffset = Vector3.zero;
	[SerializeField]
	private Vector3 _targetPos = Vector3.zero;

	private Vector3 startPos;
	private float timer;
	private float timeScale;
	private SimpleObject activeObject;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		// timeScale is 1 over the starting timer, so t runs from 0 to 1; for example, a 2 s play
		// with 0.5 s left gives 0.75.
		float t = 1f - Mathf.Max(0f, timer * timeScale);
		
		if (activeObject != null && activeObject.gameObject.activeInHierarchy) {
			UpdatePos(t);
		} else {
			Disable();
		}
		
		if (timer <= 0) {
			Disable();
		}
	}

	protected override void DoEnable(EffectData data) {
		timer = _time.randomValue;
		timeScale = 1f / timer;
		
		startPos = data.pos + _startOffset;
		transform.position = startPos;

		if (_target == null && !string.IsNullOrEmpty(_namedTarget)) {
			GameObject t = GameObject.Find(_namedTarget);
			if (t != null) {
				// The found transform is stored in _target, so later plays skip the name lookup.
				_target = t.transform;
			}
		}
		
		if (_target != null) {
			// The target position is sampled only here, so a moving target is not followed.
			_targetPos = _target.position;
		}

		activeObject = GeneralObjectFactory.Instance.GetObject(_object, startPos);

		//Set rand values
		Vector3 forward = (_targetPos - startPos).normalized;
		// SetValues must run before the UpdatePos(0) below, since the offsets read the rolled axis
		// and size.
		for (int i = _curves.Length - 1; i >= 0; i--) {
			_curves[i].SetValues(forward);
		}
		
		UpdatePos(0);
	}

	protected override void DoDisable() {
		if (activeObject != null) {
			activeObject.Deactivate();
		}
	}

	private void UpdatePos(float t) {
		Vector3 targetPos = Vector3.Lerp(startPos, _targetPos, _posCurve.Evaluate(t));
		for (int i = _curves.Length - 1; i >= 0; i--) {
			targetPos += _curves[i].GetOffset(t);
		}
		activeObject.transform.position = targetPos;
	}
}
