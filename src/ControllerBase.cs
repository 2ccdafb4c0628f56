using UnityEngine;

/// <summary>
/// Base for updaters that take and release control of entities. HasEntity reports whether one is
/// held.
/// </summary>
public abstract class ControllerBase : UpdateBehaviour
{
    public abstract void ControlEntity(Entity ent);
    public abstract void ReleaseEntity(Entity ent);

    public abstract bool HasEntity(Entity ent);
}
