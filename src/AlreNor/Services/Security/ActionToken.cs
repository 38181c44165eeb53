/*
 * A record of one user action that converts to and from JSON. The creating constructor stamps an
 * action id, an optional payload, the current time and a new GUID as the token. It then goes
 * through Init, so every constructor that takes JSON fills the fields the same way. ToJSON writes
 * the same four keys that Init reads.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame;
using System;
using UnityEngine;

namespace AlreNor.Services.Security
{
    public class ActionToken : JSONBasedClass
    {
        #region Members

        public string action_id;
        public JSONObject data;
        public int date;

        #endregion

        #region Properties

        public string action_token { get; private set; }
        /// <summary>
        /// Computed on each access, so Session.Instance must exist. For session "s1" and action "A"
        /// it gives "s1_Aaction_token".
        /// </summary>
        public string user_token_id { get { return Session.Instance.Id + "_" + action_id + "action_token"; } }

        #endregion

        #region Constructors

        public ActionToken( string actionId, JSONObject data = null )
        {
            JSONObject json = new JSONObject ();
            json[ "data" ] = data;
            json[ "action_id" ] = actionId;
            // Unix seconds, the int that Init reads back.
            json[ "date" ] = ( int )DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
            json[ "action_token" ] = Guid.NewGuid ().ToString ();
            Init ( json );
        }

        public ActionToken( JSONObject data )
        {
            Init ( data );
        }

        /// <summary>
        /// Leaves all fields at their defaults until Init is called.
        /// </summary>
        public ActionToken()
        { }

        #endregion

        #region JSON methods

        public override void Init( JSONObject json )
        {
            action_token = json[ "action_token" ].AsString;
            action_id = json[ "action_id" ].AsString;
            data = json[ "data" ].AsObject;
            date = json[ "date" ].AsInt;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "data", data },
                { "action_id", action_id },
                { "date", date },
                { "action_token", action_token }
            };
        }

        #endregion
    }
}
