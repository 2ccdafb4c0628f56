using UnityEngine;
using System.Collections.Generic;

// attached to prefab in scene. 
public class PrefabAlterLink: MonoBehaviour {

	[SerializeField]
	private	string				_linkName = null; // if null gameobject name is used
	[SerializeField]
	private Object				_target = null; // transform, gameobject or component
	[SerializeField]
	private	List<string>		_props = null; // all props set on target

	public string LinkName {
		get {
			// A null or empty link name falls back to the GameObject's name, so renaming the
			// object changes which entries match.
			return string.IsNullOrEmpty(_linkName) ? base.name : _linkName;
		}
	}

	public Object Target { get { return _target; } }

	public List<string> GetProps() {
		return _props;
	}

	public void SetProps(List<string> props) {
		_props = props;
	}
}
