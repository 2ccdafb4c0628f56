/*
 * Base for level event start conditions, which nest through the transform hierarchy. Gathering
 * takes every condition component on an object, and for an object with none it descends into that
 * object's children. The first condition on each object is flagged to own the conditions found
 * under that object. A flagged condition's CanStart needs its own check and every child's check to
 * pass, and then applies the invert flag. Gathered lists are sorted by ascending Prio.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class LevelEventCondition : MonoBehaviour
{
	[SerializeField] private int _prio;
	[SerializeField] private bool _invert;

	private List<LevelEventCondition> childConditions = new List<LevelEventCondition>();
	private bool getChildren;

	protected LevelEvent owner;

	public int Prio
	{
		get { return _prio; }
	}

	protected virtual void DoInit(LevelEvent owner) { }

	public void Init(LevelEvent owner)
	{
		this.owner = owner;
		DoInit(owner);
		if (getChildren)
		{
			childConditions = GetChildConditions(gameObject, false);
			for (int i = childConditions.Count - 1; i >= 0; i--)
				childConditions[i].Init(owner);
		}
	}

	protected abstract bool DoCheck();

	public bool CanStart()
	{
		bool ret = DoCheck();
		if (ret && getChildren)
		{
			for (int i = 0; i < childConditions.Count; i++)
				ret &= childConditions[i].CanStart();
		}
		// Invert flips the combined result, e.g. own check true with one child false gives false,
		// which becomes true when inverted.
		return ret ^ _invert;
	}

	private static void AddChildConditions(GameObject obj, List<LevelEventCondition> list)
	{
		LevelEventCondition[] childConditions = obj.GetComponents<LevelEventCondition>();
		if (childConditions.Length > 0)
		{
			childConditions[0].getChildren = true;
			list.AddRange(childConditions);
		}
		else
		{
			for (int i = obj.transform.childCount - 1; i >= 0; i--)
				AddChildConditions(obj.transform.GetChild(i).gameObject, list);
		}
	}

	public static List<LevelEventCondition> GetChildConditions(GameObject obj, bool useOwn)
	{
		List<LevelEventCondition> conditions = new List<LevelEventCondition>();
		if (useOwn)
			AddChildConditions(obj, conditions);
		else
		{
			for (int i = obj.transform.childCount - 1; i >= 0; i--)
				AddChildConditions(obj.transform.GetChild(i).gameObject, conditions);
		}

		if (conditions.Count > 0)
			conditions.Sort((LevelEventCondition a, LevelEventCondition b) => a.Prio - b.Prio);

		return conditions;
	}
}
