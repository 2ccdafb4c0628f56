/*
 * In Awake, sets a mesh renderer's sorting order to _order. It uses this object's MeshRenderer
 * when none is assigned and does nothing if there is none.
 */
using UnityEngine;

public class SortingLayerSetter : MonoBehaviour
{
	[SerializeField]
	private int _order;
	[SerializeField]
	private MeshRenderer _renderer;

	private void Awake()
	{
		if (_renderer == null)
		{
			_renderer = GetComponent<MeshRenderer>();
		}
		if (_renderer != null)
		{
			_renderer.sortingOrder = _order;
		}
	}
}
