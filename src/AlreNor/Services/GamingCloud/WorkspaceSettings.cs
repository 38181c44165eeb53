/*
 * Holds the workspace's environment, local server address, request timeout, build team name and
 * custom compile symbols, and derives the server base URL from the environment. Get returns the
 * cached instance, or else loads the settings file from streaming assets, falls back to defaults
 * if the file can't be read, and saves what it built. Save merges optional JSON and pushes the
 * environment symbol and custom symbols into SymbolsManager. It then writes the settings to the
 * cache and the settings file and saves the symbols.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Services.GamingCloud
{
    public class WorkspaceSettings : JSONBasedClass
    {
        public enum ENVIRONMENT
        {
            PROTOTYPE,
            LOCAL,
            STAGE,
            PRODUCTION
        }

        public const string CACHE_KEY = "WORKSPACE_SETTINGS";
        public const string FILE_PATH = "workspace_settings.json";

        public WorkspaceSettings()
        {
            // These defaults stand when no file or key supplies a value; BuildTeamName stays null.
            this.Environment = ENVIRONMENT.PROTOTYPE;
            // The default timeout is 5 seconds, the unit RequestHandler hands to the web request.
            this.RequestTimeout = 5;
            this.LocalIP = string.Empty;
            this.CustomSymbols = new List<string>();
        }

        public WorkspaceSettings(JSONObject json) : this()
        {
            Init(json);
        }

        #region Properties

        public ENVIRONMENT Environment { get; private set; }
        public string LocalIP { get; private set; }
        public int RequestTimeout { get; private set; }
        public List<string> CustomSymbols { get; private set; }

        public string BuildTeamName { get; private set; }

        public string ProdServerURL
        {
            get
            {
                string requestURL = "https://";
                if (this.Environment == ENVIRONMENT.LOCAL)
                {
                    // LOCAL replaces the https scheme with plain http to LocalIP on port 3000.
                    requestURL = "http://" + LocalIP + ":3000";
                }
                else if (this.Environment == ENVIRONMENT.STAGE)
                {
                    // STAGE and PRODUCTION append their host to the https scheme.
                    requestURL += "stage.api.gamebackend.example";
                }
                else if (this.Environment == ENVIRONMENT.PRODUCTION)
                {
                    requestURL += "api.gamebackend.example";
                }
                else if (this.Environment != ENVIRONMENT.PROTOTYPE)
                {
                    throw new System.Exception("You have to specifie your environment with FLAGS.");
                }
                return requestURL;
            }
        }

        #endregion Properties

        /// <summary>
        /// Get the ServerSettings instance.
        /// </summary>
        /// <returns> A Promise. </returns>
        public static IPromise<WorkspaceSettings> Get()
        {
            // A cached instance wins over the file, so edits to the file are not seen while that
            // cache entry exists.
            WorkspaceSettings settings = DataCache.GetOne<WorkspaceSettings>(CACHE_KEY, false);

            if (settings != null)
                return Promise<WorkspaceSettings>.Resolved(settings);

            return StreamingAssets.GetObject(FILE_PATH)
                .Catch(error =>
                {
                    // A missing or unreadable file becomes null, so the Then below builds default
                    // settings instead of rejecting.
                    return Promise<JSONObject>.Resolved(null);
                })
                .Then(json =>
                {
                    settings = new WorkspaceSettings(json != null ? json.AsObject : null);
                    // This writes the settings back to the cache and file; Save's promise is not
                    // chained, so the returned settings can resolve before it finishes.
                    settings.Save();

                    return Promise<WorkspaceSettings>.Resolved(settings);
                });
        }

        public override void Init(JSONObject json)
        {
            if (json == null)
                return;
            // Each ENVIRONMENT name is compared with the environment key; if none matches, the
            // current environment is kept.
            foreach (ENVIRONMENT env in EnumUtils.GetEnumValues<ENVIRONMENT>(this.Environment))
            {
                if (env.ToString() != json["environment"].AsString)
                    continue;
                this.Environment = env;
                break;
            }
            // Each optional key overwrites its property only when present.
            if (json["localIP"] != null)
                this.LocalIP = json["localIP"];
            if (json["requestTimeout"] != null)
                this.RequestTimeout = json["requestTimeout"].AsInt;
            if (json["buildTeamName"] != null)
                this.BuildTeamName = json["buildTeamName"];
            // A customSymbols array replaces the whole list; when there is no array, the list is
            // kept.
            if (json["customSymbols"].AsArray != null)
            {
                this.CustomSymbols.Clear();
                JSONArray customSymbols = json["customSymbols"].AsArray;

                for(int i = 0; i < customSymbols.Count; ++i)
                {
                    this.CustomSymbols.Add(customSymbols[i].AsString);
                }
            }
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();

            // The environment is stored by name, the form Init matches against.
            json["environment"] = this.Environment.ToString();
            json["requestTimeout"] = this.RequestTimeout;
            json.Add("buildTeamName", this.BuildTeamName);
            JSONArray symbols = new JSONArray();
            foreach(string symbol in CustomSymbols)
            {
                symbols.Add(symbol);
            }
            json.Add("customSymbols", symbols);
            if (this.LocalIP != null)
                json["localIP"] = this.LocalIP;
            return json;
        }

        /// <summary>
        /// Save this object on streamingAssets.r
        /// </summary>
        public IPromise Save(JSONObject json = null)
        {
            // The JSON is merged first so the environment symbol set below reflects it.
            if (json != null)
                Init(json);

            return SymbolsManager.Get()
                .Then(symbolsManager =>
                {
                    symbolsManager.SetDependentSymbol("ENVIRONMENT", GetEnvironmentSymbol());
                    // Here customSymbols is expected as an object mapping each symbol name to a
                    // bool, unlike the array form that Init and ToJSON use.
                    if (json != null && json["customSymbols"] != null && json["customSymbols"].AsObject != null)
                    {
                        JSONObject symbols = json["customSymbols"].AsObject;
                        // This walks the previous list before it is cleared, removing from
                        // SymbolsManager any symbol the new object no longer has.
                        foreach(string s in CustomSymbols)
                        {
                            if (symbols[s] == null)
                            {
                                symbolsManager.RemoveIndependentSymbol(s);
                            }
                        }
                        CustomSymbols.Clear();
                        foreach(string key in symbols.Keys)
                        {
                            CustomSymbols.Add(key);
                            // Every key is kept in the list whether its value is true or false;
                            // the bool is passed on to SymbolsManager.
                            symbolsManager.AffectIndependentSymbol(key, symbols[key].AsBool);
                        }
                    }
                    // The settings are persisted only after the symbols are updated, so the saved
                    // customSymbols reflects the new keys.
                    DataCache.CacheOne(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true);
                    StreamingAssets.SaveObject(FILE_PATH, ToJSON());
                    symbolsManager.Save();
                });
        }

        private string GetEnvironmentSymbol()
        {
            // Maps each environment to the value set as the ENVIRONMENT dependent symbol; a value
            // outside the enum gives an empty string.
            switch(this.Environment)
            {
                case ENVIRONMENT.LOCAL:
                    return "MJ_LOCAL";
                case ENVIRONMENT.STAGE:
                    return "MJ_STAGE";
                case ENVIRONMENT.PROTOTYPE:
                    return "MJ_PROTO";
                case ENVIRONMENT.PRODUCTION:
                    return "MJ_PRODUCTION";
                default:
                    return string.Empty;
            }
        }
    }
}
