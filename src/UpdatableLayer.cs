/*
 * Names an update layer; a serialized parent link lets layers form a hierarchy.
 */
using UnityEngine;

[PersistentScriptableObject]
public class UpdatableLayer : ScriptableObject {
	[SerializeField] private UpdatableLayer _parent;
	public UpdatableLayer Parent { get { return _parent; } }
}
