/*
 * Starts the assigned dialogue through the controller on Start when both are set, with the pause
 * layer and no replacer.
 */
using UnityEngine;

public class DialogueTest : MonoBehaviour {
	[SerializeField] Dialogue dialogue;
	[SerializeField] DialogueController _controller;
	[SerializeField] UpdatableLayer _pauseLayer;

	// Use this for initialization
	void Start () {
		if (dialogue != null && _controller != null) {
			_controller.TriggerDialogue(dialogue, _pauseLayer, null);
		}
	}
}
