/*
 * Keeps a shadow sprite under a followed transform: each LateUpdate casts a ray straight down from
 * the target for _traceDist and places the blob just above the hit, optionally tilted to the floor
 * normal, with alpha fading as height grows. When nothing is hit, it keeps the last floor height
 * but follows the target's x and z. A lost or inactive target leads to Stop, which disables the
 * effect.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Effects/Base/Blob shadow effect")]
public class BlobShadowEffect : BaseEffect {
	[SerializeField]
	private SpriteRenderer _blobSprite;
	[SerializeField]
	private LayerMask _floorLayer;
	[SerializeField]
	private float _traceDist = 3f;
	[SerializeField]
	private bool _hideOnNoHit;
	[SerializeField]
	private float _floorOffset = 0.05f;
	[SerializeField]
	private bool _rotateToNormal = true;
	[SerializeField]
	private Vector2 _alphaScale = Vector2.one;

	private Transform target;
	private Vector3 baseScale;
	private Vector3 lastPos;

	protected override void Awake() {
		base.Awake();
		// This is captured once so that each DoEnable scales from the prefab size; power 2 doubles
		// it.
		baseScale = transform.localScale;
	}

	protected override void DoEnable(EffectData data) {
		target = data.target;
		transform.localScale = baseScale*data.power;
		if (target != null) {
			lastPos = target.position;
		}
		if (_hideOnNoHit && _blobSprite != null) {
			var col = _blobSprite.color;
			col.a = 0f;
			_blobSprite.color = col;
		}
	}

	protected override void DoStop() {
		Disable();
	}

	protected override void DoDisable() {
	}

	protected override void DoUpdate() {
		if (target != null && target.gameObject.activeInHierarchy) {
			return;
		}
		target = null;
		Stop();
	}

	private void ScaleAlpha(Vector3 P, Vector3 S) {
		var col = _blobSprite.color;
		// Alpha is _alphaScale.x minus height above the floor times _alphaScale.y, clamped to
		// 0..1; with (1, 0.5) and a 1-unit gap, alpha is 0.5.
		col.a = Mathf.Clamp01(_alphaScale.x - Mathf.Abs(S.y - P.y)*_alphaScale.y);
		_blobSprite.color = col;
	}

	private void LateUpdate() {
		if (target == null) {
			return;
		}
		var p = target.position;
		var s = p - Vector3.up*_traceDist;
		BC_TraceHit hit;
		if (BC_Tracing.Instance.RayCast(p, s, out hit, _floorLayer.value)) {
			transform.position = lastPos = hit.point + Vector3.up*_floorOffset;
			if (_rotateToNormal) {
				transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
			}
			if (_blobSprite != null) {
				ScaleAlpha(p, hit.point);
			}
			return;
		}
		var curPos = lastPos;
		curPos.x = p.x;
		curPos.z = p.z;
		transform.position = curPos;
		if (_blobSprite == null) {
			return;
		}
		if (_hideOnNoHit) {
			var col = _blobSprite.color;
			col.a = 0f;
			_blobSprite.color = col;
			return;
		}
		ScaleAlpha(p, curPos);
	}
}
