/*
 * Keeps a registry of GuiNode trackers keyed by string id, with lookups that return null for
 * unknown ids, wrong node types or nodes lacking the requested event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GuiBindData
{
	private Dictionary<string, GuiNode> trackers = new Dictionary<string, GuiNode>();

	public void AddTracker(string id, GuiNode node) {
		trackers[id] = node;
	}
	public GuiNode GetTracker(string id) {
		GuiNode node;
		trackers.TryGetValue(id, out node);
		return node;
	}
	public T GetTracker<T>(string id) where T : GuiNode {
		return GetTracker (id) as T;
	}
	public T GetTrackerEvent<T>(string id) where T : class, IGuiEvent {
		GuiNode node = GetTracker(id);
		if (node != null)
			return node.GetEvent<T>();
		return null;
	}
}
