using UnityEngine;

/// <summary>
/// Parent change listener.
/// </summary>
public class ParentChangeListener : MonoBehaviour
{
	[UnityEngine.SerializeField]
	private Transform _trans = null;

	public delegate void OnChangeFunc(Transform trans, Transform parent);

	/// <summary>
	/// Occurs when the parent of object is changed.
	/// </summary>
	public event OnChangeFunc OnParentChange;

	private Transform oldParent;

	private void Awake()
	{
		// Watches this object's own transform when no other transform is assigned.
		if (_trans == null) _trans = transform;
		oldParent = _trans.parent;
	}

	/// <summary>
	/// The parent is polled once per frame, so a change that is undone within the same frame is
	/// never reported.
	/// </summary>
	private void Update()
	{
		var newParent = _trans.parent;
		if (oldParent != newParent)
		{
			oldParent = newParent;
			if (OnParentChange != null)
				OnParentChange(_trans, newParent);
		}
	}
}
