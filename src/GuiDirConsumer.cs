/*
 * Decides whether an input direction lies close enough to a configured axis to be consumed.
 */
using UnityEngine;


public abstract class GuiDirConsumerBase : MonoBehaviour
{
	public abstract bool		ConsumeDir (Vector2 dir);
}
public class GuiDirConsumer : GuiDirConsumerBase
{
	[SerializeField]
	Vector2					_dir		= Vector2.right;
	[SerializeField]
	bool					_abs		= true;
	[SerializeField]
	float					_threshold	= 0.15f;

	public override bool	ConsumeDir (Vector2 dir)
	{
		// Example: dir (-3,0) normalizes to (-1,0), and its dot with (1,0) is -1; with _abs that
		// becomes 1 > 0.15, so true. A zero dir gives 0, so false.
		float		comp	= Vector2.Dot (dir.normalized, _dir);
		if (_abs)
		{
			comp	= Mathf.Abs (comp);
		}
		return comp > _threshold;
	}
}
