/*
 * Destroys its whole game object in Awake whenever the game is playing.
 */
using UnityEngine;

public class EditorOnlyObject : MonoBehaviour
{
	void Awake()
	{
		if ( Application.isPlaying )
		{
			Remove();
		}
	}

	public void Remove()
	{
		DestroyImmediate( this.gameObject );
	}
}
