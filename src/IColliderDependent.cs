/// <summary>
/// Marks a component that belongs with the collider on its object.
/// </summary>
public interface IColliderDependent
{
}
