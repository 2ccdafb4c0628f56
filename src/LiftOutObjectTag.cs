/*
 * Marks an object and exposes one serialized flag, LiftHierarchy, defaulting to true.
 */
using UnityEngine;

public class LiftOutObjectTag : MonoBehaviour {
	[SerializeField]
	private bool _liftHierachy = true;
	public bool LiftHierarchy {
		get {
			return _liftHierachy;
		}
	}
}
