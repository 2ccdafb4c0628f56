/*
 * Each time the component is enabled, hides all listed objects and then shows one, picked with
 * weight prob. Example: probs [1,1,2] give a total of 4, and a rand of 2.5 picks the third. An
 * entry with no object still takes its share, and picking it leaves everything hidden.
 */
using UnityEngine;

public class RandomObjectDisplay : MonoBehaviour
{
	[System.Serializable]
	public class Data
	{
		public GameObject obj;
		public float prob;
	};

	[SerializeField]
	private Data[] _data;

	private void OnEnable()
	{
		if (_data != null && _data.Length > 0)
		{
			float total = 0f;
			for (int i = _data.Length-1; i >= 0; i--)
			{
				Data d = _data[i];
				if (d.obj != null)
				{
					d.obj.SetActive(false);
				}
				total += d.prob;
			}
			float rand = total * Random.value;
			total = 0f;
			for (int i = 0; i < _data.Length; i++)
			{
				Data d = _data[i];
				total += d.prob;
				if (total >= rand)
				{
					if (d.obj != null)
					{
						d.obj.SetActive(true);
					}
					return;
				}
			}
			// Reached only if rounding leaves the running sum below rand; the last entry is used
			// then.
			GameObject obj = _data[_data.Length-1].obj;
			if (obj != null)
			{
				obj.SetActive(true);
			}
		}
	}
}
