/*
 * Fills sibling GameObjects from a list of GuiContentData, one object per item. The pool is the
 * tagged children of _listObject's parent: applying deactivates all of them, then reactivates or
 * clones them in order and fills each with GuiNode.ApplyData. Subclasses read the shown objects
 * and the last applied list through the protected getters.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiListApplier : GuiContentApplier {
	[SerializeField]
	private GameObject _listObject;
	private List<GameObject> savedListObjects = new List<GameObject>();
	/// <summary>
	/// Collected lazily from the parent's children that carry GuiListObjectTag. The template is
	/// tagged first, so it is counted in the pool. The scan runs again whenever the cached list is
	/// empty.
	/// </summary>
	private List<GameObject> ListObjects {
		get {
			if (savedListObjects.Count == 0) {
				if (_listObject.GetComponent<GuiListObjectTag>() == null) {
					_listObject.AddComponent<GuiListObjectTag>();
				}
				savedListObjects =  GetListObjects(_listObject.transform.parent, savedListObjects);
			}
			return savedListObjects;
		}
	}

	private void ClearList() {
		List<GameObject> listObjects = ListObjects;
		for (int i = listObjects.Count-1; i >= 0; i--) {
			listObjects[i].SetActive(false);
		}
	}

	private static List<GameObject> GetListObjects(Transform root, List<GameObject> result) {
		int num = root.childCount;
		if (result == null) {
			result = new List<GameObject>();
		}
		for (int i = 0; i < num; i++) {
			Transform child = root.GetChild(i);
			if (child.GetComponent<GuiListObjectTag>() != null) {
				result.Add(child.gameObject);
			}
		}
		return result;
	}
	/// <summary>
	/// Reuses the first inactive pooled object in list order. When none is inactive, it clones the
	/// template under the same parent and names it template name plus new count, so a third object
	/// gets the suffix 3.
	/// </summary>
	private GameObject GetNextListObject() {
		List<GameObject> listObjects = ListObjects;
		for (int i = 0; i < listObjects.Count; i++) {
			GameObject ret = listObjects[i];
			if (!ret.activeSelf) {
				ret.SetActive(true);
				return ret;
			}
		}
		GameObject obj = GameObjectUtility.TransformInstantiate(_listObject, _listObject.transform.parent);
		obj.name = _listObject.name+(listObjects.Count+1);
		obj.SetActive(true);
		listObjects.Add(obj);
		return obj;
	}
	
	/// <summary>
	/// Returns a new list on each call, in pool order. After ApplyList, these objects match the
	/// applied items one to one.
	/// </summary>
	protected List<GameObject> GetActiveListObjects() {
		List<GameObject> listObjects = ListObjects;
		List<GameObject> ret = new List<GameObject>();
		for (int i = 0; i < listObjects.Count; i++) {
			if (listObjects[i].activeSelf) {
				ret.Add(listObjects[i]);
			}
		}
		return ret;
	}

	private List<GuiContentData> currInData;
	protected List<GuiContentData> GetActiveInData() {
		return currInData;
	}
	/// <summary>
	/// Pool objects beyond list.Count stay inactive. For example, 5 pooled objects and 3 items
	/// leave the last two hidden.
	/// </summary>
	protected void ApplyList(List<GuiContentData> list) {
		ClearList();
		for (int i = 0; i < list.Count; i++) {
			GameObject obj = GetNextListObject();
			GuiNode.ApplyData(obj, list[i]);
		}
	}

	protected override bool CanMatch(object data) {
		return data is List<GuiContentData>;
	}
	protected override void DoApply(object data) {
		List<GuiContentData> inList = (List<GuiContentData>)data;
		ApplyList(inList);
		// Saved only after the list has been applied, for subclasses that map a shown object back
		// to its data.
		currInData = inList;
	}
}
