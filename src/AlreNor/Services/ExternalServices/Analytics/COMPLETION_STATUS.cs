/*
 * Outcome of a play session for analytics, either failed or completed.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public enum COMPLETION_STATUS
    {
        FAIL,
        COMPLETE
    }
}
