/*
 * Fires or unfires when other code reports movement or stopping through Moved and Stopped.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Move trigger")]
public class MoveTrigger : RoomTrigger
{
	public void Moved()
	{
		if (_fireOnMove) {
			if (_refire && IsFired) {
				Unfire();
			}
			Fire();
		}
	}
	
	public void Stopped()
	{
		if (_fireOnStop) {
			if (_refire && IsFired) {
				Unfire();
			}
			Fire();
		}
		
		// Unfire on stop runs after any fire on stop, so with both set the trigger ends unfired.
		if (_unfireOnStop) {
			Unfire();
		}
	}
	
	[SerializeField]
	bool _fireOnStop;
	
	[SerializeField]
	bool _unfireOnStop;
	
	[SerializeField]
	bool _fireOnMove = true;
	
	[SerializeField]
	bool _refire;
}
