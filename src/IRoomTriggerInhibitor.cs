/// <summary>
/// Declares two bool checks on a RoomTrigger, one for firing and one for unfiring.
/// </summary>
public interface IRoomTriggerInhibitor {
	bool CheckInhibitFire(RoomTrigger trigger);
	bool CheckInhibitUnfire(RoomTrigger trigger);
}
