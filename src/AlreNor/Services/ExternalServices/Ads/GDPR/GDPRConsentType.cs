/*
 * Player consent state for ads under GDPR: accepted, denied, or not yet known.
 */
namespace AlreNor.Services.ExternalServices.Ads.GDPR
{
    public enum GDPRConsentType
    {
        Accepted,
        Denied,
        Unknown
    }
}
