/*
 * Spawns a random number of lightning bolts from the effect position toward a point along the
 * normal, then disables itself at once.
 */
using UnityEngine;

public class LightningQuickEffect : BaseQuickEffect {

	[SerializeField]
	private Lightning _lightning;
	[SerializeField]
	private bool _scaleLength;
	[SerializeField]
	private bool _scaleScale;
	[SerializeField]
	private int _minBolts = 1;
	[SerializeField]
	private int _maxBolts = 1;
	[SerializeField]
	private float _length = 1f;
	[SerializeField]
	private float _scale = 1f;
	[SerializeField]
	private Vector3 _offset = Vector3.zero;
	
	protected override void DoEnable(EffectData data) {
		// Integer Random.Range excludes its upper bound, hence the +1; with 1 and 3 the count is
		// 1, 2 or 3.
		int n = UnityEngine.Random.Range(_minBolts, _maxBolts + 1);
		Vector3 endPos = data.pos;
		if (_scaleLength) {
			// Example: normal up, power 2 and _length 1.5 put the end 3 units above data.pos.
			endPos += data.normal * data.power * _length;
		} else {
			endPos += data.normal * _length;
		}
		
		float realScale = _scale;
		if (_scaleScale) {
			realScale *= data.power;
		}
		
		LightningFactory lightFactory = LightningFactory.Instance;
		while (n-- > 0) {
			Lightning realBolt = lightFactory.StartLightning(_lightning, data.pos + _offset, endPos + _offset, realScale);
			realBolt.Stop();
		}
		Disable();
	}

	protected override void DoDisable() {
	}
}
