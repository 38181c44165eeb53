using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// The player session (device id, player id and token), kept in the DataCache across launches.
    /// </summary>
    public class Session : JSONBasedClass
    {
        private const string CACHE_KEY = "SESSION";

        private static Session _instance;

        /// <summary>
        /// Restored from the cache on first access; a device without one gets a new GUID, kept from
        /// then on.
        /// </summary>
        public static Session Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = DataCache.GetOne<Session>(CACHE_KEY, false) ?? new Session();
                    if (_instance.DeviceId == null)
                    {
                        _instance.DeviceId = Guid.NewGuid().ToString();
                        _instance.Save();
                    }
                }

                return _instance;
            }
        }

        public string DeviceId { get; private set; }
        public string Id { get; private set; }
        public string Token { get; private set; }

        /// <summary>
        /// A session counts as open only when both id and token are present.
        /// </summary>
        public bool IsOpen { get { return Id != null && Token != null; } }

        public override void Init(JSONObject json)
        {
            DeviceId = json["deviceId"];
            Id = json["id"];
            Token = json["token"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "deviceId", DeviceId },
                { "id", Id },
                { "token", Token }
            };
        }

        /// <summary>
        /// Takes the id and token of an account answer; the device id stays.
        /// </summary>
        public void Open(JSONObject json)
        {
            Id = json["id"];
            Token = json["token"];
            Save();
        }

        public void Close()
        {
            Id = null;
            Token = null;
            Save();
        }

        public void Save()
        {
            DataCache.CacheOne(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true);
        }
    }
}
