namespace AlreNor.Services.DevTools.StateMachine
{
    /// <summary>
    /// Screen state; Initialize runs each time the state becomes active.
    /// </summary>
    public abstract class State
    {
        public virtual void Initialize()
        {
            /* Override in child classes if needed */
        }

        public abstract void OnDraw();
    }
}
