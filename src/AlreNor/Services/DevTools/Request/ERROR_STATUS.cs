namespace AlreNor.Services.DevTools.Request
{
    /// <summary>
    /// The backend's error codes ("code" of each error).
    /// </summary>
    public enum ERROR_STATUS
    {
        UNKNOWN_ERROR = 0,
        NETWORK_ERROR = 1,
        WRONG_TOKEN = 2
    }
}
