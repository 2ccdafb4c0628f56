/*
 * Defines one rule of a tile brush: a pattern of eight neighbor conditions, the tile to place when
 * the pattern matches, a rotation for that tile and an extra priority. Neighbor.Match tests one
 * condition against the neighbor found on the grid, and IsMatch requires every non-null condition
 * to hold. GetRotatedNeighbors turns the pattern around the centre cell, and Priority ranks rules
 * by how many neighbors they constrain.
 */
using UnityEngine;

[PersistentScriptableObject]
public class TileBrushTile : ScriptableObject
{
	public enum Mode
	{
		None,
		Tile,
		Same,
		Any,
		AnyNotNull,
		Not,
		NotSame,
		TileGroup,
		SameGroup,
		NotGroup,
		NotSameGroup
	}

	[System.Serializable]
	public class Neighbor
	{
		/// <summary>
		/// The default, Any, accepts every neighbor.
		/// </summary>
		public TileBrushTile.Mode mode = TileBrushTile.Mode.Any;
		public TileBrush brushTile;
		public TileBrushGroup brushGroup;

		/// <summary>
		/// a is the rule, b is the neighbor found, and forBrush is the brush being painted, which
		/// the Same modes compare against. The group modes that require a match need a non-null
		/// neighbor, while the Not group modes accept an empty one. A mode that is not listed here
		/// fails.
		/// </summary>
		public static bool Match(TileBrushTile.Neighbor a, TileBrushTile.Neighbor b, TileBrush forBrush)
		{
			if (a.mode == TileBrushTile.Mode.None)
				return b.brushTile == null;
			if (a.mode == TileBrushTile.Mode.Tile)
				return b.brushTile == a.brushTile;
			if (a.mode == TileBrushTile.Mode.Same)
				return b.brushTile == forBrush;
			if (a.mode == TileBrushTile.Mode.Any)
				return true;
			if (a.mode == TileBrushTile.Mode.AnyNotNull)
				return b.brushTile != null;
			if (a.mode == TileBrushTile.Mode.Not)
				return b.brushTile != a.brushTile;
			if (a.mode == TileBrushTile.Mode.NotSame)
				return b.brushTile != forBrush;
			if (a.mode == TileBrushTile.Mode.TileGroup)
				return b.brushTile != null && b.brushTile.Group == a.brushGroup;
			if (a.mode == TileBrushTile.Mode.SameGroup)
				return b.brushTile != null && b.brushTile.Group == forBrush.Group;
			if (a.mode == TileBrushTile.Mode.NotGroup)
				return b.brushTile == null || b.brushTile.Group != a.brushGroup;
			if (a.mode == TileBrushTile.Mode.NotSameGroup)
				return b.brushTile == null || b.brushTile.Group != forBrush.Group;
			return false;
		}
	}

	[SerializeField]
	private TileBrushTile.Neighbor[] _neighbors;

	[SerializeField]
	private Tileset.ObjectRef _tile;

	[SerializeField]
	private float _tileRotAngle;

	[SerializeField]
	private Vector3 _tileRotAxis = Vector3.up;

	[SerializeField]
	private int _addPrio = 0;

	public TileBrushTile.Neighbor[] GetNeighbors()
	{
		// Makes the array exactly eight slots long: a five-entry array keeps its five entries and
		// gains three nulls, and a longer one keeps only its first eight. The new array replaces
		// the field.
		if(_neighbors == null || _neighbors.Length != 8)
		{
			TileBrushTile.Neighbor[] array = new TileBrushTile.Neighbor[8];
			if(_neighbors != null)
			{
				for(int i = 0; i < 8 && i < _neighbors.Length; i++)
				{
					array[i] = _neighbors[i];
				}
			}
			_neighbors = array;
		}
		return _neighbors;
	}

	public void SetNeighbors(TileBrushTile.Neighbor[] ns)
	{
		this._neighbors = ns;
	}

	private static void swap<T>(ref T a, ref T b)
	{
		T tmp = b;
		b = a;
		a = tmp;
	}

	/// <summary>
	/// Rotates the array left by swapping blocks, so the element at middle comes first. A negative
	/// middle counts from the end, so -1 moves the last element to the front. middle must lie
	/// between -8 and 7.
	/// </summary>
	private static void rotate(TileBrushTile.Neighbor[] list, int middle)
	{
		{
			if(middle < 0) middle = list.Length + middle;
			int start = 0;
			int end = list.Length;

			int next = middle;
			while(start != next)
			{
				swap(ref list[start++], ref list[next++]);
				if(next == end) next = middle;
				else if(start == middle) middle = next;
			}
		}
	}

	public TileBrushTile.Neighbor[] GetRotatedNeighbors(int steps)
	{
		TileBrushTile.Neighbor[] ns = GetNeighbors();
		// sorted like upper-left, up, upper-right, left, right, lower-left, lower-down, lower-right

		TileBrushTile.Neighbor[] rot = new TileBrushTile.Neighbor[8];
		rot[0] = ns[0];
		rot[1] = ns[1];
		rot[2] = ns[2];
		rot[3] = ns[4];
		rot[4] = ns[7];
		rot[5] = ns[6];
		rot[6] = ns[5];
		rot[7] = ns[3];
		rotate(rot, steps);

		// Maps the ring back to grid order.
		TileBrushTile.Neighbor[] result = new TileBrushTile.Neighbor[8];
		result[0] = rot[0];
		result[1] = rot[1];
		result[2] = rot[2];
		result[4] = rot[3];
		result[7] = rot[4];
		result[6] = rot[5];
		result[5] = rot[6];
		result[3] = rot[7];
		return result;
	}

	public bool IsMatch(TileBrushTile.Neighbor[] tiles, TileBrush forBrush)
	{
		for (int i = 0; i < tiles.Length && i < _neighbors.Length; i++)
		{
			// Null conditions are skipped, so they act like Any.
			if (_neighbors [i] != null && !TileBrushTile.Neighbor.Match (_neighbors [i], tiles [i], forBrush))
				return false;
		}
		return true;
	}

	public Tileset.ObjectRef Tile
	{
		get
		{
			return _tile;
		}
		set
		{
			_tile = value;
		}
	}

	public int Priority
	{
		get
		{
			// For example, three conditions other than Any or AnyNotNull with _addPrio 5 give 3 *
			// 10 + 5 = 35.
			int n = 0;
			TileBrushTile.Neighbor[] ns = GetNeighbors();
			for(int i = 0; i < ns.Length; i++)
			{
				if(ns[i] != null && ns[i].mode != TileBrushTile.Mode.Any && ns[i].mode != TileBrushTile.Mode.AnyNotNull) n++;
			}
			return n * 10 + _addPrio;
		}
	}

	public int AddPrio
	{
		get
		{
			return _addPrio;
		}
		set
		{
			_addPrio = value;
		}
	}

	public void SetRot(float angle, Vector3 axis)
	{
		_tileRotAxis = axis;
		_tileRotAngle = angle;
	}

	public void GetRot(out float angle, out Vector3 axis)
	{
		angle = _tileRotAngle;
		axis = _tileRotAxis;
	}

	public Quaternion TileRot
	{
		get
		{
			// The angle is in degrees around _tileRotAxis.
			return Quaternion.AngleAxis(_tileRotAngle, _tileRotAxis);
		}
	}

}
