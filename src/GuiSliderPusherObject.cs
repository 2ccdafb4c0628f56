/*
 * Passes vertical input to a GuiSlidable only when pusherState allows that push direction.
 */
using UnityEngine;


public class GuiSliderPusherObject : MonoBehaviour
{
	public enum EStates
	{
		None = 0,
		Down,
		Up,
		Both
	}
	[SerializeField]
	GuiSlidable		_slidable;

	public EStates	pusherState;

	public bool		UpdateValue (Vector2 dir)
	{
		dir.x	= 0f;
		// The x part is dropped first, so y must exceed 0.5 in size. Example: (0.9,0.3) becomes
		// (0,0.3) with sqrMagnitude 0.09, which is rejected.
		if (dir.sqrMagnitude > 0.25f)
		{
			if (dir.y < 0f)
			{
				// down
				if (pusherState == EStates.Down || pusherState == EStates.Both)
				{
					return _slidable.UpdateValue (dir);
				}
			}
			else if (pusherState == EStates.Up || pusherState == EStates.Both)
			{
				return _slidable.UpdateValue (dir);
			}
		}
		return false;
	}
}
