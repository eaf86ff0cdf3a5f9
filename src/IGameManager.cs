/// <summary>
/// Common life cycle of the managers started in order by Managers.
/// </summary>
public interface IGameManager
{
    ManagerStatus status { get; }

    void Startup();
    void ResetAll();
}
