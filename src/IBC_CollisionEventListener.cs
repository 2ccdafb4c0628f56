/// <summary>
/// Base of the six collision and trigger listener interfaces. A collider takes listeners of this
/// type and sends each event kind to those that implement its interface.
/// </summary>
public interface IBC_CollisionEventListener
{
}
