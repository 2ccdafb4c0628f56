/*
 * Registers this object with the layout group that FindInParents returns for its transform while
 * it is enabled, also in edit mode, and moves the registration when Update sees that the parent
 * has changed.
 */
using UnityEngine;


[ExecuteInEditMode]
public class GuiLayoutObject : MonoBehaviour {
	[SerializeField] private int _prio = 0;

	public int Prio {
		get { return _prio; }
	}

	private Transform oldParent;
	void OnEnable() {
		oldParent = transform.parent;
		AddToList(oldParent);
	}
	void OnDisable() {
		RemoveFromList(oldParent);
	}
	void AddToList(Transform root) {
		GuiLayoutGroup group = Group;
		if (group != null) {
			group.AddObject(this);
		}
	}
	void RemoveFromList(Transform root) {
		// Searches from the remembered parent, because by the time Update notices a change the
		// transform already sits under a new one.
		GuiLayoutGroup group = root != null ? root.FindInParents<GuiLayoutGroup>() : null;
		if (group != null) {
			group.RemoveObject(this);
		}
	}

	void Update() {
		if (oldParent != transform.parent) {
			RemoveFromList(oldParent);
			oldParent = transform.parent;
			AddToList(oldParent);
		}
	}

	public GuiLayoutGroup Group {
		get {
			return transform.FindInParents<GuiLayoutGroup>();
		}
	}
}
