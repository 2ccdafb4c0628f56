/*
 * Name-to-object store for content; setting a name again overwrites it, and unknown names read
 * back as null.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GuiContentData {
	private Dictionary<string, object> data = new Dictionary<string, object>();
	
	public void SetValue(string name, object value) {
		data[name] = value;
	}
	public object GetValue(string name) {
		object v;
		data.TryGetValue(name, out v);
		return v;
	}
}
