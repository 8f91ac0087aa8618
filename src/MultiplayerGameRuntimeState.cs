/// <summary>
/// Per-game logic that runs while a multiplayer game is Active, made by the game's data asset
/// (MultiplayerGameData.GetRuntimeState) when the game starts running and stepped every sim tick.
/// This base runner only keeps time; game types with logic of their own derive from it.
/// </summary>
public class MultiplayerGameRuntimeState
{
    /// <summary>
    /// Sim tick of the action that started the game.
    /// </summary>
    public int StartTick { get; protected set; }

    /// <summary>
    /// Seconds the game has been running.
    /// </summary>
    public float ElapsedTime { get; protected set; }

    public virtual void OnGameStart(MultiplayerGameData data, MultiplayerGameInfo info)
    {
        StartTick = info != null ? info.tick : 0;
        ElapsedTime = 0f;
    }

    public virtual void Update(MultiplayerGameData data, float dt)
    {
        ElapsedTime += dt;
    }

    /// <summary>
    /// Copies this runner into target, replacing target with a new runner of this one's type when
    /// it is missing or of another type.
    /// </summary>
    public void CopyTo(ref MultiplayerGameRuntimeState target)
    {
        if (target == null || target.GetType() != GetType())
        {
            target = CreateEmpty();
        }
        CopyStateTo(target);
    }

    protected virtual MultiplayerGameRuntimeState CreateEmpty()
    {
        return new MultiplayerGameRuntimeState();
    }

    /// <summary>
    /// target is always of this runner's type.
    /// </summary>
    protected virtual void CopyStateTo(MultiplayerGameRuntimeState target)
    {
        target.StartTick = StartTick;
        target.ElapsedTime = ElapsedTime;
    }
}
