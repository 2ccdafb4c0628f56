/*
 * A room action that does nothing when fired and always reports success.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Actions/Dummy action" )]
public class DummyAction : RoomAction
{
	protected override bool DoFire( bool fast )
	{
		return true;
	}
};
