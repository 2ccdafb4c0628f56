/*
 * Stores a serialized tile brush and exposes it read-only.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BrushTileData : TileData
{
    [SerializeField]
    private TileBrush _brush;

    public TileBrush Brush
    {
        get { return _brush; }
    }
}
