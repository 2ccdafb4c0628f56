/*
 * Plays an effect on the scene object named _target while a level event runs. Its power can
 * optionally follow a curve of event time, and the effect is stopped when the event ends.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Level/Level event comps/Level event effect")]
public class LevelEventEffect : LevelEventComp
{
	[SerializeField] private BaseEffect _effect;
	[SerializeField] private string _target;
	[SerializeField] private bool _scaleEffect;
	[SerializeField] private AnimationCurve _scaleCurve;

	private PoolReference<BaseEffect> effectRef;

	protected override void DoStartEvent(float startTime)
	{
		GameObject targetObject = GameObject.Find(_target);
		if (targetObject != null)
		{
			BaseEffect.EffectData effData = new BaseEffect.EffectData();
			effData.target = targetObject.transform;
			effData.graphics = targetObject.GetComponentInChildren<EntityGraphics>();
			if (_scaleEffect)
				effData.power = _scaleCurve.Evaluate(startTime);

			// The pool reference is kept so that updates and stop can reach the effect while it is
			// still valid.
			effectRef = EffectFactory.Instance.CreateEffect(_effect, effData);
		}
	}

	protected override void DoStopEvent()
	{
		if (effectRef != null && effectRef.IsValid)
			effectRef.Object.Stop();
		// Cleared even when the effect was no longer valid, so a later stop does nothing.
		effectRef = null;
	}

	protected override void DoUpdateEvent(float t)
	{
		if (_scaleEffect)
		{
			if (effectRef != null && effectRef.IsValid)
				effectRef.Object.SetPower(_scaleCurve.Evaluate(t));
		}
	}
}
