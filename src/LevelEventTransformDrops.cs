/*
 * Registers item drop transformers from _data when a level event starts, and stops them all when
 * it ends.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Level/Level event comps/Level event transform drops")]
public class LevelEventTransformDrops : LevelEventComp
{
	[SerializeField] private ItemDropTransformer.PerItemData[] _data;

	private List<ItemDropTransformer.Tag> tags = new List<ItemDropTransformer.Tag>();

	protected override void DoStartEvent(float startTime)
	{
		ItemDropTransformer trans = ItemDropTransformer.Instance;
		for (int i = 0; i < _data.Length; i++)
		{
			// Tags are kept so that each registered transformer can be stopped later.
			tags.Add(trans.AddTransformer(_data[i]));
		}
	}

	protected override void DoStopEvent()
	{
		for (int i = tags.Count - 1; i >= 0; i--)
			tags[i].Stop();
		// Cleared so that a restarted event does not stop stale tags.
		tags.Clear();
	}
}
