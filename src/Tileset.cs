/*
 * Stores serialized lists of tile and decoration references, tile brushes and a fill tile. Each
 * list getter creates an empty list when the field is null, so callers get a live list they can
 * edit in place. The setters replace the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

[PersistentScriptableObject]
public class Tileset : ScriptableObject
{
	[System.Serializable]
	public class ObjectRef
	{
		public string path;
		public string objectGuid;
	}

	[SerializeField]
	private List<ObjectRef> _tiles;

	[SerializeField]
	private List<ObjectRef> _decorations;

	[SerializeField]
	private List<TileBrush> _brushes;

	[SerializeField]
	private ObjectRef _fillTile;

	private List<GameObject> tiles;
	private List<GameObject> decorations;

	public List<ObjectRef> GetRefTiles()
	{
		if(_tiles == null)
		{
			_tiles = new List<Tileset.ObjectRef>();
		}
		return _tiles;
	}

	public void SetRefTiles(List<ObjectRef> refs)
	{
		_tiles = refs;
	}

	public List<ObjectRef> GetRefDecorations()
	{
		if(_decorations == null)
		{
			_decorations = new List<Tileset.ObjectRef>();
		}
		return _decorations;
	}

	public void SetRefDecorations(List<ObjectRef> refs)
	{
		_decorations = refs;
	}

	public List<TileBrush> GetTileBrushes()
	{
		if(_brushes == null)
		{
			_brushes = new List<TileBrush>();
		}
		return _brushes;
	}

	public ObjectRef FillTile
	{
		get
		{
			return _fillTile;
		}
		set
		{
			_fillTile = value;
		}
	}
}
