using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shakes the object it sits on (a camera below its follower) by offsetting its local position
/// from where it rests. Timed shakes end by themselves; continuous ones run until their tag is
/// stopped. Shakers are found by their id.
/// </summary>
public class CameraShaker : MonoBehaviour
{
	[SerializeField]
	private string _id;

	private static List<CameraShaker> shakers = new List<CameraShaker>();

	public class ShakeTag
	{
		public float freq;
		public float amp;
		public float time;
		public float timer;
		public AnimationCurve curve;
		public float scale = 1f;
		public bool timed;
		public CameraShaker owner;

		public void Stop()
		{
			if (owner != null)
			{
				owner.shakes.Remove(this);
				owner = null;
			}
		}

		public void SetScale(float scale)
		{
			this.scale = scale;
		}

		/// <summary>
		/// The amplitude now: a timed shake follows its curve over its time (flat without one).
		/// </summary>
		public float CurrentAmp
		{
			get
			{
				float a = amp * scale;
				if (timed && curve != null)
					a *= curve.Evaluate(Mathf.Clamp01(timer / time));
				return a;
			}
		}
	}

	private List<ShakeTag> shakes = new List<ShakeTag>();
	private Vector3 restPos;
	private bool offset;
	private float clock;

	/// <summary>
	/// The shaker with the id, or null. With onlyActive, one that is not active and enabled is not
	/// found.
	/// </summary>
	public static CameraShaker GetShakerById(string id, bool onlyActive = false)
	{
		for (int i = shakers.Count - 1; i >= 0; i--)
		{
			CameraShaker s = shakers[i];
			if (s != null && s._id == id && (!onlyActive || s.isActiveAndEnabled))
				return s;
		}
		return null;
	}

	private void Awake()
	{
		shakers.Add(this);
	}

	private void OnDestroy()
	{
		shakers.Remove(this);
	}

	public void StartShake(float freq, float amp, float time, AnimationCurve curve)
	{
		shakes.Add(new ShakeTag { freq = freq, amp = amp, time = time, curve = curve, timed = true, owner = this });
	}

	public ShakeTag StartContShake(float freq, float amp)
	{
		ShakeTag tag = new ShakeTag { freq = freq, amp = amp, owner = this };
		shakes.Add(tag);
		return tag;
	}

	private void LateUpdate()
	{
		if (offset)
			transform.localPosition = restPos;
		offset = false;
		if (shakes.Count == 0)
		{
			clock = 0f;
			return;
		}

		clock += Time.deltaTime;
		Vector3 shake = Vector3.zero;
		for (int i = shakes.Count - 1; i >= 0; i--)
		{
			ShakeTag tag = shakes[i];
			if (tag.timed)
			{
				tag.timer += Time.deltaTime;
				if (tag.timer >= tag.time)
				{
					tag.Stop();
					continue;
				}
			}
			// Two sines off by a little more than a half and a third keep the offset from
			// following a line.
			float w = 2f * Mathf.PI * tag.freq * clock;
			float a = tag.CurrentAmp;
			shake += new Vector3(Mathf.Sin(w), Mathf.Sin(w * 1.57f + 1f), Mathf.Sin(w * 0.73f + 2f) * 0.5f) * a;
		}

		if (shakes.Count > 0)
		{
			restPos = transform.localPosition;
			transform.localPosition = restPos + shake;
			offset = true;
		}
	}
}
