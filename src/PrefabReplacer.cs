/*
 * On Awake, replaces its own GameObject with an instance of _prefab under the same parent and
 * name, combining both transforms. It then fires _notify and destroys itself.
 */
using UnityEngine;

/// <summary>
/// Prefab replacer.
/// </summary>
public class PrefabReplacer : MonoBehaviour
{
	[UnityEngine.SerializeField]
	private GameObject _prefab = null;

	[UnityEngine.SerializeField]
	private BetterEvent _notify = null;

	private bool wasApplied;

	/// <summary>
	/// Apply this instance.
	/// </summary>
	public void Apply()
	{
		// The flag keeps a second Apply, made before the deferred Destroy runs, from instantiating
		// again.
		if (wasApplied) return;
		wasApplied = true;

		var instance = Instantiate(_prefab) as GameObject;
		instance.name = name;

		var T = instance.transform;
		T.parent = transform.parent;
		// Position adds, scale multiplies per axis and rotation composes, so the prefab's local
		// values act as an offset.
		T.localPosition = transform.localPosition + _prefab.transform.localPosition;

		var A = transform;
		var B = _prefab.transform;
		  
		var s = A.localScale;
		var b = B.localScale;
		s.x *= b.x;
		s.y *= b.y;
		s.z *= b.z;
		T.localScale = s;

		T.localRotation = A.localRotation * B.localRotation;

		if (_notify != null) _notify.Invoke();
		Destroy (gameObject);
	}

	private void Awake()
	{
		Apply();
	}
}
