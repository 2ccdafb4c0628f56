/*
 * A room trigger that adds no behavior of its own to RoomTrigger.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Triggers/Dummy trigger")]
public class DummyTrigger : RoomTrigger
{
}
