/*
 * Serializable min/max pair that yields a random float between its bounds, or min itself when max
 * is below min.
 */
using UnityEngine;

[System.Serializable]
public class Range {
	[SerializeField]
	private float _min;
	[SerializeField]
	private float	_max;

	public Range(float min, float max) {
		this._min = min;
		this._max = max;
	}

	public float min { get { return _min; } }
	public float max { get { return _max; } }

	public float randomValue {
		get {
			if (_max < _min) {
				return _min;
			} else {
				return Random.Range(_min, _max);
			}
		}
	}
}
