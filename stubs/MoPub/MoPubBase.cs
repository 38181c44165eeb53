// Stand-in for the MoPub SDK's MoPubBase: the SDK configuration, networks, consent status and banner enums.
public class MoPubBase
{
    public class SdkConfiguration
    {
        public string AdUnitId;
        public RewardedNetwork[] NetworksToInit;
    }

    public class RewardedNetwork
    {
        public static readonly RewardedNetwork AppLovin = new RewardedNetwork("AppLovin");
        public static readonly RewardedNetwork Unity = new RewardedNetwork("Unity");
        public static readonly RewardedNetwork Vungle = new RewardedNetwork("Vungle");
        public static readonly RewardedNetwork IronSource = new RewardedNetwork("IronSource");
        public static readonly RewardedNetwork Facebook = new RewardedNetwork("Facebook");
        public static readonly RewardedNetwork Chartboost = new RewardedNetwork("Chartboost");

        private readonly string _name;

        private RewardedNetwork(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public static class Consent
    {
        public enum Status
        {
            Unknown,
            Denied,
            Consented
        }
    }

    /// <summary>Serialized field types only; no value is named.</summary>
    public enum BannerType
    {
    }

    /// <summary>
    /// No positions are named here; MoPub's AdPosition names them, such as TopCenter and
    /// BottomCenter.
    /// </summary>
    public enum AdPosition
    {
    }
}
