/*
 * Fades a renderer's material color from _from to _to as the shared interpolation drives t from 0
 * to 1, using the same two colors in both directions.
 */
using UnityEngine;

public class ColorInterpolator : GeneralInterpolator
{
	[SerializeField] private Renderer _renderer;
	[SerializeField] private Color _from = Color.black;
	[SerializeField] private Color _to = Color.clear;

	private Material mat;

	private Color start, end;

	private void OnDestroy()
	{
		if (mat != null) {
			Destroy (mat);
		}
	}

	protected override void DoStartInterpolation (bool isIn)
	{
		start = _from;
		end = _to;

		if (mat == null) {
			// Renderer.material hands back a material instance for this renderer, which is why
			// OnDestroy destroys it.
			mat = _renderer.material;
		}
		_renderer.enabled = true;
	}

	protected override void DoInterpolate (float t)
	{
		if (mat != null) {
			// For example, black to clear at t = 0.5 gives color (0, 0, 0, 0.5).
			mat.color = start + (end - start) * t;
		}
	}
}
