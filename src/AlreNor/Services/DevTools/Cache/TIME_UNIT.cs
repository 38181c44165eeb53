namespace AlreNor.Services.DevTools.Cache
{
    /// <summary>
    /// Unit of a DataCache duration.
    /// </summary>
    public enum TIME_UNIT
    {
        Milliseconds
    }
}
