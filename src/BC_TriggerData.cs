/// <summary>
/// One trigger contact, seen from myCollider: collider is the other side.
/// </summary>
public class BC_TriggerData
{
    public BC_Collider collider;
    public BC_Collider myCollider;

    public BC_TriggerData(BC_Collider collider, BC_Collider myCollider)
    {
        this.collider = collider;
        this.myCollider = myCollider;
    }
}
