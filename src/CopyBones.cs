/*
 * Holds a source and a target skinned mesh renderer, editable in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CopyBones : MonoBehaviour
{
	[SerializeField] SkinnedMeshRenderer _from;
	[SerializeField] SkinnedMeshRenderer _to;

	void Unused()
	{
		SkinnedMeshRenderer r = _from;
		r = _to;
		_to = r;
	}
}
