/*
 * Tints the light changer with a given tag during a level event: a color combiner is added at
 * start, its strength follows a curve of event time on each update, and it is stopped at the end.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Level event comps/Level event change light")]
public class LevelEventChangeLight : LevelEventComp
{
	[SerializeField] private string _lightChangerTag;
	[SerializeField] private AnimationCurve _valueCurve;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private LevelLightChanger.ColorCombineMode _mode = LevelLightChanger.ColorCombineMode.Multiply;

	private LevelLightChanger changer;
	private LevelLightChanger.ColorCombiner combiner;

	protected override void DoStartEvent(float startTime)
	{
		changer = LevelLightChanger.GetChangerByTag(_lightChangerTag);
		// If no changer matches the tag, no combiner is made, and updates and stop then do
		// nothing.
		if (changer != null)
			combiner = changer.AddColorCombiner(_color, _mode, _valueCurve.Evaluate(startTime));
	}

	protected override void DoStopEvent()
	{
		if (combiner != null)
		{
			combiner.Stop();
			// Cleared so that a second stop does not stop the combiner again.
			combiner = null;
		}
	}

	protected override void DoUpdateEvent(float t)
	{
		if (combiner != null)
			combiner.Value = _valueCurve.Evaluate(t);
	}
}
