/*
 * Static helpers for friend search and Facebook friend import through the server request API.
 * SearchAlreNorUser checks the session, posts the prefix and builds User objects from the
 * response. ImportAllFacebookFriends chains FetchAllFacebookriends, which queries the Graph API
 * for friend ids, into AddFacebookFriends, which posts those ids to the server. AddFacebookFriend
 * wraps a single id in an array and reuses the same path.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Facebook;
using RSG;

namespace AlreNor.Services.MetaGame
{
    public static class Friendship
    {
        public static IPromise<List<User>> SearchAlreNorUser(string prefix)
        {
            Promise<List<User>> prm = new Promise<List<User>>();

            // With no open session the promise is rejected at once and no request is made.
            if (!Session.Instance.IsOpen)
            {
                prm.Reject(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "You are not logged in."));
                return prm;
            }

            const string action = "/friendship/search";
            JSONObject jsonRequest = new JSONObject();
            jsonRequest.Add("prefix", prefix);

            // Failures from the post are forwarded into prm by the Catch; Done ends the chain.
            RequestHandler.Post(action, jsonRequest).Then(res =>
            {
                List<User> res_usr = new List<User>();
                JSONArray array_usr = res.Data["users"].AsArray;

                // A response without a usable "users" array rejects instead of resolving an empty
                // list.
                if (array_usr == null)
                {
                    prm.Reject(new AlreNorError(ERROR_STATUS.UNKNOWN_ERROR, "Could not parse JSONObject."));
                    return;
                }

                foreach (JSONObject usr in array_usr)
                    res_usr.Add(new User(usr));

                prm.Resolve(res_usr);
            }).Catch(err =>
            {
                prm.Reject(err);
            }).Done();

            return prm;
        }

        /*
         * Import alls facebook friends
         */
        public static IPromise<APIResponse> ImportAllFacebookFriends(bool forceAdd)
        {
            return FetchAllFacebookriends()
                .Then(array => AddFacebookFriends(array, forceAdd));
        }

        /*
        * Fetch alls facebook friends
        */
        public static IPromise<JSONArray> FetchAllFacebookriends()
        {
            FBDelegate fb = new FBDelegate("/me/friends?fields=id");
            
            fb.StartCall();

            return fb.ResultPromise.Then(dir => {

                // Keeps only each record's "id" string, so the resulting array holds plain
                // Facebook ids.
                JSONArray data = dir["data"].AsArray;
                JSONArray facebookIds = new JSONArray();
                foreach (JSONObject record in data)
                    facebookIds.Add(record["id"].AsString);

                return facebookIds;
            });
        }

        /*
         * Send a string array to server containing a FB user ids
         * This is not safe to call only at login, the the user might not process at this time
         * update the DB representation, and be taken by the matchmaking system
         */
        public static IPromise<APIResponse> AddFacebookFriends(JSONArray facebookIds, bool forceAdd)
        {
            // An empty id list resolves straight away with SuccessResponse and sends no request.
            if (facebookIds.Count == 0)
            {
                Promise<APIResponse> promise = new Promise<APIResponse>();
                promise.Resolve(APIResponse.SuccessResponse);
                return promise;
            }

            const string action_add = "/friendship/add/facebook";
            const string action_add_with_friend = "/friendship/add/facebook/friends";
            // forceAdd selects the ".../friends" endpoint; otherwise the plain add endpoint is
            // used.
            string action = forceAdd ? action_add_with_friend : action_add;
            // The ids go out as the array's string form under "facebook_ids", not as a nested JSON
            // array.
            JSONObject jsonRequest = new JSONObject().Accumulate("facebook_ids", facebookIds.ToString()) as JSONObject;
            return RequestHandler.Post(action, jsonRequest);
        }

        /*
         * Send a string array to server containing a FB user ids
         */
        public static IPromise<APIResponse> AddFacebookFriend(string facebookId, bool forceAdd)
        {
            JSONArray facebookIds = new JSONArray();
            facebookIds.Add(facebookId);
            return AddFacebookFriends(facebookIds, forceAdd);
        }
    }
}
