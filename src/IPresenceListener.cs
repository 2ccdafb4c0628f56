/// <summary>
/// Declares pushing a PresenceId with an int priority, which returns a PresenceListener.Tag.
/// </summary>
public interface IPresenceListener {
	PresenceListener.Tag PushPresence(PresenceId id, int prio);
}
