/*
 * Read-only asset that exposes a shared 2D anchor and layout settings: a layout switch, base and
 * offset vectors, and a float layout anchor. Every value is set in the inspector; the defaults are
 * zero with layout switched on.
 */
using UnityEngine;

[PersistentScriptableObject]
public class OverlayAnchorGroup : ScriptableObject
{
	public Vector2 Anchor
	{
		get
		{
			return this._anchor;
		}
	}

	public bool DoLayout
	{
		get
		{
			return this._doLayout;
		}
	}

	public Vector3 LayoutOffset
	{
		get
		{
			return this._layoutOffset;
		}
	}

	public Vector3 LayoutBase
	{
		get
		{
			return this._layoutBase;
		}
	}

	public float LayoutAnchor
	{
		get
		{
			return this._layoutAnchor;
		}
	}

	[SerializeField]
	private float _layoutAnchor;

	[SerializeField]
	private Vector2 _anchor = Vector2.zero;

	[SerializeField]
	private bool _doLayout = true;

	[SerializeField]
	private Vector3 _layoutOffset = Vector3.zero;

	[SerializeField]
	private Vector3 _layoutBase = Vector3.zero;
}
