/*
 * A server-side error carried as an exception, with the server's numeric code converted to
 * ERROR_STATUS and the text kept as the exception message. It is built either from a JSON object
 * with "code" and "message" or directly from both values.
 */
using System;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
    public class AlreNorError : Exception
    {
        /// <summary>
        /// The message comes from the "message" string and the code from the integer in "code", the
        /// two keys APIResponse.ToJSON writes.
        /// </summary>
        public AlreNorError(JSONObject json) : base((string)json["message"])
        {
            Code = (ERROR_STATUS) json["code"].AsInt;
        }
        
        public AlreNorError(ERROR_STATUS code, string message) : base(message)
        {
            Code = code;
        }
        
        public ERROR_STATUS Code { get; private set; }
    }
}
