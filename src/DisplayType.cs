/// <summary>
/// What AdsManager shows after a finished game. Serialized in AdsManager.displays, so the order is kept.
/// </summary>
public enum DisplayType
{
    None,
    Interstitial,
    PopupRate,
    PopupNoAds
}
