namespace AlreNor.Services.DevTools.Request
{
    /// <summary>
    /// The backend's "status" of an answer.
    /// </summary>
    public enum ALRENOR_STATUS
    {
        FAIL = 0,
        SUCCESS = 1
    }
}
