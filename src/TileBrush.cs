/*
 * Holds a brush's candidate tiles and returns the first one whose IsMatch accepts a neighbour
 * matrix, so tile order decides which of several matches wins. PrioritizeTiles sets that order by
 * dropping null entries and sorting by Priority, highest first. NullBrush is an empty brush
 * created lazily and shared through a static field.
 */
using UnityEngine;
using System.Collections.Generic;

[PersistentScriptableObject]
public class TileBrush : ScriptableObject {
	[SerializeField]
	private TileBrushTile[] _tiles = null;
	[SerializeField]
	private TileBrushGroup _group;

	public TileBrushTile[] GetTiles() {
		return _tiles;
	}

	public TileBrushGroup Group { get { return _group; } }

	public TileBrushTile GetMatchingTile(TileBrushTile.Neighbor[] matrix) {
		for (int i = 0; i < _tiles.Length; i++) {
			if (_tiles[i].IsMatch(matrix, this)) {
				return _tiles[i];
			}
		}
		// Returned when no tile accepts the matrix.
		return null;
	}

	private static TileBrush nullInstance = null;
	public static TileBrush NullBrush {
		get {
			if (nullInstance == null) {
				nullInstance = ScriptableObject.CreateInstance<TileBrush>();
			}
			return nullInstance;
		}
	}

	public void PrioritizeTiles() {
		var list = new List<TileBrushTile>(_tiles.Length);
		for (int i = 0; i < _tiles.Length; i++) {
			if (_tiles[i] != null) {
				list.Add(_tiles[i]);
			}
		}

		// b minus a sorts in descending order: for priorities 1 and 5, the comparison gives 5 - 1
		// = 4, so priority 5 comes first.
		list.Sort((a,b) => b.Priority - a.Priority);
		_tiles = list.ToArray();
	}
}
