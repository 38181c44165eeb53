/*
 * Wraps a server reply of the form status, data and errors into a typed response and turns it back
 * into JSON. The JSON constructor runs Init, which fills Status, Data and Errors; ToJSON writes
 * the same three keys back. Status and errors pass through ALRENOR_STATUS and AlreNorError, and
 * ToJSON writes error codes as ints, so the two methods mirror each other. The two static
 * responses are templates, and the parameterless constructor copies the success one through
 * ToJSON.
 */
using System.Collections.Generic;
using System.Text;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.DevTools.Request
{
    public class APIResponse : JSONBasedClass
    {
        /// <summary>
        /// The template is built with the JSON constructor, so the parameterless constructor can
        /// read it without recursion. Whether status 1 maps to SUCCESS depends on the enum values.
        /// </summary>
        public static readonly APIResponse SuccessResponse = new APIResponse(new JSONObject { { "status", 1 } });
        public static readonly APIResponse FailResponse = new APIResponse(new JSONObject { { "status", 0 } });

        /// <summary>
        /// A new default response takes status, data and errors from a fresh ToJSON of the success
        /// template, so it never shares an object with the template.
        /// </summary>
        public APIResponse() : this(SuccessResponse.ToJSON()) { }

        public APIResponse(JSONObject json)
        {
            // Errors must exist before Init runs, because Init appends to it.
            Errors = new List<AlreNorError>();
            Init(json);
        }

        public ALRENOR_STATUS Status { get; private set; }
        public JSONObject Data { get; private set; }
        public List<AlreNorError> Errors { get; private set; }
        /// <summary>
        /// Only the SUCCESS value counts as success; any other status, including values outside the
        /// enum, is a failure.
        /// </summary>
        public bool IsSuccess => Status == ALRENOR_STATUS.SUCCESS;

        /// <summary>
        /// With one error, the output is the status line, an optional data line, then "Errors : ["
        /// followed by tab-indented Code and Message lines and a closing "]".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Status : ").Append(Status.ToString()).Append("\n");
            if (Data != null)
            {
                sb.Append("Data : ").Append(Data.ToString()).Append("\n");
            }

            if (Errors.Count > 0)
            {
                sb.Append("Errors : [");
            }

            foreach (var error in Errors)
            {
                sb.Append("\tCode : ").Append(error.Code).Append("\n")
                    .Append("\tMessage : ").Append(error.Message).Append("\n");
            }
            if (Errors.Count > 0)
                sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Init appends to Errors rather than replacing it, so calling it twice on the same
        /// instance keeps the earlier errors.
        /// </summary>
        public override void Init(JSONObject json)
        {
            // The numeric status is cast to ALRENOR_STATUS without a range check, so any integer
            // the server sends is accepted.
            Status = (ALRENOR_STATUS)json["status"].AsInt;
            Data = json["data"].AsObject;
            // A missing or non-array "errors" entry leaves Errors as it was.
            var errorsJsonArray = json["errors"].AsArray;
            if (errorsJsonArray != null)
            {
                foreach (JSONNode errorJson in errorsJsonArray)
                {
                    // Each element is cast to JSONObject, so every entry in the array must be an
                    // object.
                    Errors.Add(new AlreNorError((JSONObject) errorJson));
                }
            }
        }

        /// <summary>
        /// The output has the keys that Init reads, so passing it to the JSON constructor rebuilds
        /// an equal response.
        /// </summary>
        public override JSONObject ToJSON()
        {
            var errorsJsonArray = new JSONArray();
            foreach (var error in Errors)
            {
                errorsJsonArray.Add(new JSONObject {{"code", (int) error.Code}, {"message", error.Message}});
            }
            return new JSONObject
            {
                {"data", Data},
                {"status", (int) Status},
                {"errors", errorsJsonArray}
            };
        }
    }
}
