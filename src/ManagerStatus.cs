/// <summary>
/// Values of IGameManager.status; Initializing is 0, the default, and Started is 1.
/// </summary>
public enum ManagerStatus
{
    Initializing,
    Started
}
