/*
 * Plays a dialogue through _controller on activation or a non-fast fire, then fires each _next
 * observer with this triggerer once the dialogue ends. A fast fire skips the dialogue and
 * fast-fires _next at once. When no dialogue or controller is available, _next is fired
 * immediately.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Dialogue observer")]
public class DialogueEventObserver : RoomEventObserver
{
// Exposed Member Fields

	[SerializeField] DialogueController _controller;
	[SerializeField] Dialogue _dialogue;
	[SerializeField] Dialogue[] _altDialogs;
	[SerializeField] ExprHolderBinding _expr;
	[SerializeField] UpdatableLayer _pauseLayer;
	[SerializeField] RoomEventObserver[] _next;

// Private Methods

	private Dialogue GetDialogue()
	{
		if (_altDialogs == null ||
			_altDialogs.Length == 0 || _expr == null)
			return _dialogue;

		int toRet = _expr.Evaluate();

		// _expr selects a 1-based alternative, and 0 or a value past the array falls back to
		// _dialogue; e.g. 2 with three alts returns _altDialogs[1].
		if (toRet == 0 || toRet > _altDialogs.Length)
			return _dialogue;
		else
			return _altDialogs[toRet - 1];
	}

	private void PlayDialogue()
	{
		Dialogue realD = GetDialogue();

		if (realD == null || _controller == null)
		{
			FireNext(false);
			return;
		}

		if (_next != null && _next.Length > 0)
			_controller.TriggerDialogue(realD, _pauseLayer, DialogueDone);
		else
			_controller.TriggerDialogue(realD, _pauseLayer, null);
	}

	private void DialogueDone()
	{
		FireNext(false);
	}

	private void FireNext(bool fast)
	{
		if (_next != null)
		{
			Entity triggerer = Triggerer;
			for (int i = _next.Length - 1; i >= 0; i--)
			{
				if (_next[i] != null)
				{
					_next[i].SetTriggerer(triggerer, false);
					_next[i].FireOnFire(fast);
				}
			}
		}
	}

// RoomEventObserver Methods

	protected override void OnActivate(bool activate)
	{
		if (activate)
			PlayDialogue();
	}

	protected override void OnFire(bool fast)
	{
		if (!fast)
			PlayDialogue();
		else
			FireNext(true);
	}
}
