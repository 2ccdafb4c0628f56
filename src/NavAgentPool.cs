/*
 * Keeps a reusable set of DummyNavAgent objects under one lazily created GameObject. GetAgent
 * reuses the most recently deactivated agent or instantiates a new one. Each agent calls
 * AgentDeactivated when it deactivates, which puts it back on the inactive list.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavAgentPool : MonoBehaviour {

	private static NavAgentPool instance;

	private List<DummyNavAgent> allAgents = new List<DummyNavAgent>();
	private List<DummyNavAgent> inactive = new List<DummyNavAgent>();

	private DummyNavAgent MakeNewAgent(DummyNavAgent prefab)
	{
		DummyNavAgent result = (DummyNavAgent)Instantiate(prefab);
		result.transform.parent = transform;
		result.transform.localPosition = Vector3.zero;
		result.transform.localScale = prefab.transform.localScale;

		result.Setup(this);

		allAgents.Add(result);

		return result;
	}

	public DummyNavAgent GetAgent(DummyNavAgent prefab, Entity target)
	{
		DummyNavAgent result;
		// prefab is only used when nothing is inactive; a reused agent keeps whatever prefab it
		// was made from.
		if (inactive.Count > 0) {
			result = inactive[inactive.Count-1];
			inactive.RemoveAt(inactive.Count-1);
		} else {
			result = MakeNewAgent(prefab);
		}

		result.Activate(target);

		return result;
	}

	public void AgentDeactivated(DummyNavAgent agent)
	{
		// The Contains check keeps an agent from being listed twice if Deactivate runs more than
		// once before reuse.
		if (!inactive.Contains(agent)) {
			inactive.Add(agent);
		}
	}

	public static NavAgentPool Instance {
		get {
			if (instance == null)
            {
                GameObject GO = new GameObject("NavAgentPool");
                instance = GO.AddComponent<NavAgentPool>();
			}

			return instance;
		}
	}
}
