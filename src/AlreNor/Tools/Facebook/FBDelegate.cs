/*
 * Wraps one Facebook Graph API GET request in a promise. The constructor prepares the callback,
 * StartCall queues FB.API for the main thread, and ResultPromise settles when the callback runs. A
 * cancelled call, an error text or a missing result dictionary rejects with an exception naming
 * the route; otherwise the raw response is parsed into a JSONObject.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Tools.Facebook
{
    public class FBDelegate
    {
        private FacebookDelegate<IGraphResult> Deleg;
        private Promise<JSONObject> resultPromise;

        private readonly string route;
        private readonly Dictionary<string, string> parameters;

        public FBDelegate(string route, Dictionary<string, string> parameters = null)
        {
            this.route = route;
            this.resultPromise = new Promise<JSONObject>();

            if(parameters == null){
                // A null set becomes empty so FB.API always gets a dictionary.
                parameters = new Dictionary<string, string>();
            }
            this.parameters = parameters;

            this.Deleg = delegate(IGraphResult result)
            {
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
                {
                    resultPromise.Reject(new Exception("Route : " + route + " Error: " + result.Error + " result : " + result.RawResult));
                    return;
                }

                // Parses RawResult; ResultDictionary is only checked for null above.
                JSONObject json = JSONNode.Parse(result.RawResult).AsObject;

                resultPromise.Resolve(json);
                return;
            };
        }


        public IPromise<JSONObject> ResultPromise
        {
            get { return resultPromise; }
        }
        public void StartCall()
        {
            MainThreadExecutor.ExecuteInUpdate(delegate
            {
                FB.API(route, HttpMethod.GET, Deleg, parameters);
            });
        }
    }
}
