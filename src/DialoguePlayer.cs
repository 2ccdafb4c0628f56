using UnityEngine;

// DialoguePlayer
// plays dialogue
// responsible for doing the running of Dialogue and also loading objects
public class DialoguePlayer : MonoBehaviour {
	// currently playing dialogue
	Dialogue currentDialogue;

	// dialogue objects
	[SerializeField] DialogueObjects objects;

	// is there current dialogue?
	public bool Dialogue {
		get { return currentDialogue; }
	}

	// delegate declarations
	public delegate void DialogueFunc (Dialogue dialogue);

	// on dialogue start
	public event DialogueFunc OnDialogueStart;
	// on dialogue end
	public event DialogueFunc OnDialogueEnd;

	// sets/loads the instance of the DialoguePlayer
	static DialoguePlayer instance = null;
	public static DialoguePlayer Instance {
		get {
			if (instance == null) {
				// Kept across scene loads.
				instance = SystemRoot.FindOrMakeSystemObject<DialoguePlayer>("DialoguePlayer", true);
				// make it dontdestroyonload
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	// does the instance exist?
	public static bool InstanceExists {
		get { return instance != null; }
	}

	// is the player running?
	public bool IsRunning {
		get { return currentDialogue != null; }
	}

	public void PlayDialogue (Dialogue dialogue, IDialogReplacer replacer) {
		// first, is there already dialogue?
		if (currentDialogue != null) {
			// interrupt it
			Debug.LogWarning("Interrupting " + currentDialogue + " for " + dialogue);
			// Fires OnDialogueEnd for the old dialogue and destroys objects, so a fresh window is
			// taken below.
			StopDialogue();
		}
		currentDialogue = dialogue;

		// load dialogue ui stuff if need be
		if (objects == null) {
			// load it
			var prefab = Resources.Load<DialogueObjects>("Dialogue/_DialogueObjects");
			if (prefab != null) {
				objects = OverlayWindow.GetPooledWindow(prefab);
			} else {
				Debug.LogWarning("Can't find resource _DialogueObjects");
				return;
			}
		}
		// this can fail if no dialogue objects
		currentDialogue.StartDialogue(objects, replacer);
		// invoke the start event
		if (OnDialogueStart != null) {
			OnDialogueStart(currentDialogue);
		}
	}

	public bool ShouldProceed () {
		return currentDialogue != null && currentDialogue.IntroDone();
	}

	// proceed dialogue
	public void Proceed () {
		if (currentDialogue != null) {
			// Proceed returning false means the dialogue has finished.
			if (!currentDialogue.Proceed()) {
				// stop the dialogue
				StopDialogue();
			}
		} else {
			// With no dialogue, OnDialogueEnd still fires, with a null argument.
			StopDialogue();
		}
	}

	public void StopDialogue () {
		// invoke end event
		if (OnDialogueEnd != null) {
			OnDialogueEnd(currentDialogue);
		}
		// destroy any stuff
		if (objects != null) {
			// The window is destroyed on every stop and fetched again on the next PlayDialogue.
			Destroy(objects.gameObject);
			objects = null;
		} else {
			Debug.LogError("Dialog objects is already destroyed?!?!?!?");
		}
		currentDialogue = null;
	}
}
