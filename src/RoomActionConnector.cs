/*
 * Ties a group of room actions together so that firing any one of them fires every member,
 * including the one that fired, each with fast set to true. Subscriptions are made only in play
 * mode and only when the group has two or more entries.
 */
using UnityEngine;

[AddComponentMenu( "Ittle 2/Room/Actions/Action connector" )]
[ExecuteInEditMode]

public class RoomActionConnector : MonoBehaviour
{
	[SerializeField] private RoomAction[] _actions;

	void Awake()
	{
		if( Application.isPlaying )
			if( _actions != null && _actions.Length > 1 )
			{
				for( int i = 0; i < _actions.Length; i++ )
				{
					var act = _actions[i];
					if( act != null )
						act.OnFire += Fired;
				}
			}
	}

	void OnDestroy()
	{
		// This is not limited to play mode. Removing a handler that was never added leaves a C#
		// event unchanged.
		if( _actions != null && _actions.Length > 1 )
		{
			for( int i = 0; i < _actions.Length; i++ )
			{
				var act = _actions[i];
				if( act != null )
					act.OnFire -= Fired;
			}
		}
	}

	void Fired( RoomAction action, bool fast )
	{
		for( int i = 0; i < _actions.Length; i++ )
		{
			var act = _actions[i];
			if( act != null )
				act.Fire( true );
		}
	}
};
