/*
 * Plays an ObjectTransformer in the _isIn direction on activation or fire. When _reverseOnUnfire
 * is set, it plays the opposite way on deactivation.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Object transform observer")]
public class ObjectTransformEventObserver : RoomEventObserver
{
	[SerializeField]
	private ObjectTransformer _transformer;
	[SerializeField]
	private bool _isIn = true;
	[SerializeField]
	private bool _reverseOnUnfire = true;
	[SerializeField]
	private bool _resetOnReset;
		
	private void DoPlay(bool dir)
	{
		this._transformer.Play(dir);
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoPlay(this._isIn);
			return;
		}
		if (this._reverseOnUnfire)
		{
			this.DoPlay(!this._isIn);
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoPlay(this._isIn);
			return;
		}
		// A fast fire jumps straight to the end state and does not animate.
		this._transformer.FastForward(this._isIn);
	}
		
	protected override void OnReset()
	{
		// Reset snaps back to the reversed state only when both flags are set.
		if (this._resetOnReset && this._reverseOnUnfire)
		{
			this._transformer.FastForward(!this._isIn);
		}
	}
}
