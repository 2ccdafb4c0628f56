/*
 * Base for layout components: it keeps registered children in a list sorted by ascending priority
 * and, after each add or successful remove, calls the subclass hook and then passes the whole list
 * on for repositioning.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class GuiLayoutGroup : MonoBehaviour {
	private List<GuiLayoutObject> savedObjs = null;

	protected List<GuiLayoutObject> GetCurrentObjs() {
		if (savedObjs == null) {
			savedObjs = new List<GuiLayoutObject>();
		}
		// Drops entries whose objects were destroyed, walking backwards so each removal leaves the
		// unvisited indices unchanged.
		for (int i = savedObjs.Count - 1; i >= 0; --i) {
			if (savedObjs[i] == null) {
				savedObjs.RemoveAt(i);
			}
		}
		return savedObjs;
	}

	virtual protected void ListUpdated(List<GuiLayoutObject> allObjects) {}
	virtual protected void ObjectAdded(GuiLayoutObject obj) {}

	public void AddObject(GuiLayoutObject obj) {
		bool ins = false;
		List<GuiLayoutObject> allObjs = GetCurrentObjs();
		for (int i = 0; i < allObjs.Count; ++i) {
			// Strict less-than places a new object after any existing ones of equal priority.
			if (obj.Prio < allObjs[i].Prio) {
				ins = true;
				allObjs.Insert(i, obj);
				break;
			}
		}
		if (!ins) {
			allObjs.Add(obj);
		}
		ObjectAdded(obj);
		ListUpdated(allObjs);
	}

	virtual protected void ObjectRemoved(GuiLayoutObject obj) {}
	public void RemoveObject(GuiLayoutObject obj) {
		List<GuiLayoutObject> objs = GetCurrentObjs();
		bool removed = objs.Remove(obj);
		if (removed) {
			ObjectRemoved(obj);
			ListUpdated(objs);
		}
	}
}
