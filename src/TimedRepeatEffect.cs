/*
 * For _time seconds, replays all of _realEffects each time a random interval runs out. Each burst
 * jitters the position by a random point in an ellipsoid with half-axes _posRandomizeValue.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Quick/Timed repeat effect")]
public class TimedRepeatEffect : BaseQuickEffect, IUpdatable {

	[SerializeField]
	private Range _repeatInterval;
	[SerializeField]
	private float _time = 1f;
	[SerializeField]
	private BaseQuickEffect[] _realEffects;
	[SerializeField]
	private Vector3 _posRandomizeValue = Vector3.one;

	private EffectData currData;
	private float timer;
	private float intervalTimer;

	void IUpdatable.UpdateObject() {
		timer -= Time.deltaTime;
		intervalTimer -= Time.deltaTime;

		// At most one burst fires per frame, even if the interval is shorter than the frame.
		if (intervalTimer <= 0) {
			Vector3 oldPos = currData.pos;
			Vector3 randV = UnityEngine.Random.insideUnitSphere;
			// A zero component in _posRandomizeValue keeps that coordinate fixed.
			currData.pos += new Vector3(randV.x * _posRandomizeValue.x, randV.y * _posRandomizeValue.y, randV.z * _posRandomizeValue.z);
			for (int i = 0; i < _realEffects.Length; i++) {
				EffectFactory.Instance.PlayQuickEffect(_realEffects[i], currData);
			}
			// Restored so the jitter does not build up across bursts.
			currData.pos = oldPos;
			intervalTimer = _repeatInterval.randomValue;
		}
		
		if (timer <= 0) {
			Disable();
		}
	}
	
	protected override void DoEnable(EffectData data) {
		currData = data;
		timer = _time;
		intervalTimer = _repeatInterval.randomValue;
	}

	protected override void DoDisable() {
	}
}
