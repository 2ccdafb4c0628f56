/// <summary>
/// Declares separate hooks for frame update, late update, fixed update, pause changes and ticks,
/// each extending IBaseUpdateable so every implementer exposes an UpdatableLayer; DummyUpdatable
/// implements four of them with empty bodies and a null layer.
/// </summary>
public interface IBaseUpdateable
{
    UpdatableLayer Layer { get; }
}

public interface IUpdatable : IBaseUpdateable
{
    void UpdateObject();
}

public interface ILateUpdatable : IBaseUpdateable
{
    void LateUpdateObject();
}

public interface IFixedUpdatable : IBaseUpdateable
{
    void FixedUpdateObject();
}

public interface IPauseListener : IBaseUpdateable
{
    void PauseChanged(bool pause);
}

public interface ITickableUpdatable : IBaseUpdateable
{
    bool AllowTickSkipping { get; }
    void Tick();
}

/// <summary>
/// Simple, dummy updatable that can be created to prevent NullRefs on client or server side,
/// only implements IUpdatable, ILateUpdatable, IFixedUpdatable and IPauseListener
/// </summary>
public class DummyUpdatable : IUpdatable, ILateUpdatable, IFixedUpdatable, IPauseListener
{
    #region IUpdatable implementation

    void IUpdatable.UpdateObject()
    {
    }
    #endregion

    #region ILateUpdatable implementation
    void ILateUpdatable.LateUpdateObject()
    {
    }

    #region IFixedUpdatable implementation

    void IFixedUpdatable.FixedUpdateObject()
    {
    }
    #endregion
    #endregion

    #region IPauseListener implementation

    void IPauseListener.PauseChanged(bool pause)
    {
    }
    #endregion

    UpdatableLayer IBaseUpdateable.Layer
    {
        get
        {
            // No layer is reported, so code that reads Layer from a dummy gets null.
            return null;
        }
    }
}
