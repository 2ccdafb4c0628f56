/*
 * Defines one animated property driven by ObjectTransformer. RecordStates captures start and end
 * from the target for a direction. ApplyState sets either endpoint directly. DoUpdate sets the
 * in-between pose from progress t.
 */
using UnityEngine;

public abstract class ObjectTransformerBase : MonoBehaviour
{
	public abstract void RecordStates(Transform target, bool dir);
	public abstract void ApplyState(Transform target, bool endState);
	public abstract void DoUpdate(Transform target, float t, bool isIn);
}
