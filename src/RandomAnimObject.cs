/*
 * At random intervals from _time, picks one entry by weighted chance and shows and plays its
 * animation. When _hideObjects is set, the animator objects start hidden and are hidden again in
 * the first Update after their animation stops.
 */
using UnityEngine;

public class RandomAnimObject : MonoBehaviour
{
	[System.Serializable]
	public class Data
	{
		public EntityAnimator animator;
		public string anim;
		public float prob = 1f;
	};

	[SerializeField]
	private Data[] _data;
	[SerializeField]
	private Range _time;
	
	private float timer;

	[SerializeField]
	private bool _hideObjects = true;

	/// <summary>
	/// Weighted pick by cumulative sum. Example: probs [1,3] give a total of 4. A rand of 2 passes
	/// the first entry (1 &lt; 2) and picks the second (4 ≥ 2).
	/// </summary>
	private Data GetRandomData()
	{
		if (_data == null || _data.Length == 0)
		{
			return null;
		}
		float total = 0f;
		for (int i = 0; i < _data.Length; i++)
		{
			total += _data[i].prob;
		}

		float rand = total * Random.value;
		total = 0f;
		for (int i = 0; i < _data.Length; i++)
		{
			total += _data[i].prob;
			if (total >= rand)
			{
				return _data[i];
			}
		}
		// Reached only if rounding leaves the running sum just below rand.
		return _data[_data.Length-1];
	}

	private void PlayRandomAnim()
	{
		Data data = GetRandomData();
		if (data != null && data.animator != null && !string.IsNullOrEmpty(data.anim))
		{
			data.animator.gameObject.SetActive(true);
			data.animator.PlayAnim(data.anim, 0);
		}
	}

	private void Start()
	{
		timer = _time.randomValue;

		if (_hideObjects && _data != null)
		{
			for (int i = _data.Length-1; i >= 0; i--)
			{
				Data d = _data[i];
				if (d.animator != null)
				{
					d.animator.gameObject.SetActive(false);
				}
			}
		}
	}

	private void Update()
	{
		if (_hideObjects && _data != null)
		{
			for (int i = _data.Length-1; i >= 0; i--)
			{
				EntityAnimator anim = _data[i].animator;
				// Hiding runs before the timer check, so an object shown this frame is not yet
				// judged on its IsPlaying state.
				if (anim != null && anim.gameObject.activeInHierarchy && !anim.IsPlaying)
				{
					anim.gameObject.SetActive(false);
				}
			}
		}
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			timer = _time.randomValue;
			PlayRandomAnim();
		}
	}
}
