/*
 * Base node of a tree of interpolators, where subclasses override the three Do hooks.
 * StartInterpolation activates the object, checks the direction flags to see whether this node
 * takes part, runs the start hook and recurses into children. Interpolate then passes t down only
 * through nodes that took part. FinishInterpolation runs the finish hook for taking-part nodes,
 * may hide the object, and recurses only from those nodes.
 */
using UnityEngine;

public class GeneralInterpolator : MonoBehaviour
{
	[SerializeField] private bool _updateOnIn = true;
	[SerializeField] private bool _updateOnOut = true;
	[SerializeField] private bool _hideWhenDone = true;

	[SerializeField] private GeneralInterpolator[] _children;

	private bool doInterpolate;

	private bool ShouldUpdate(bool isIn)
	{
		return (_updateOnIn && isIn) || (_updateOnOut && !isIn);
	}

	protected virtual void DoStartInterpolation(bool isIn) { }

	public void StartInterpolation (bool isIn)
	{
		gameObject.SetActive (true);
		// This is reset on every start, so a node skipped for this direction ignores later
		// Interpolate calls, and its children are never reached through it.
		doInterpolate = false;

		if (ShouldUpdate (isIn)) {
			doInterpolate = true;
			DoStartInterpolation (isIn);

			if(_children != null)
			{
				for(int i=0; i<_children.Length; i++)
				{
					if(_children[i] != null)
					{
						_children[i].StartInterpolation(isIn);
					}
				}
			}
		}
	}

	protected virtual void DoFinishInterpolation(bool isIn, bool isTransition) { }

	public void FinishInterpolation(bool isIn, bool isTransition)
	{
		bool should = ShouldUpdate (isIn);

		if (should) {
			DoFinishInterpolation (isIn, isTransition);
		}

		// This check sits outside the should test, so a node skipped for this direction is still
		// hidden when _hideWhenDone is set.
		if (_hideWhenDone) {
			gameObject.SetActive (false);
		}

		if (should && _children != null) {
			for (int i = 0; i < _children.Length; i++) {
				if (_children [i] != null) {
					_children [i].FinishInterpolation (isIn, isTransition);
				}
			}
		}
	}

	protected virtual void DoInterpolate(float t) { }
	
	public void Interpolate (float t)
	{
		if (doInterpolate) {
			DoInterpolate (t);

			if (_children != null) {
				for (int i = 0; i < _children.Length; i++) {
					if (_children [i] != null) {
						_children [i].Interpolate (t);
					}
				}
			}
		}
	}
}
