/// <summary>
/// The player's animation states. The values are the Animator's "State" parameter, so they are written out.
/// </summary>
public enum PlayerState
{
    Fall = 0,
    Hook = 1,
    HookStopped = 2,
    HookSlow = 3,
    HookFast = 4,
    Roll = 5,
    Finished = 6
}
