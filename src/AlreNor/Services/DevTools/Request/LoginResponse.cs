/*
 * Reads login-specific fields from a general API response. The base constructor copies status,
 * data and errors by round-tripping the response through ToJSON. The new-user flag and merge
 * source are then read from the original response's data.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
    public class LoginResponse : APIResponse
    {
        public static readonly LoginResponse ValidResponse = new LoginResponse(APIResponse.SuccessResponse);
        public static readonly LoginResponse InvalidResponse = new LoginResponse(APIResponse.FailResponse);

        /// <summary>
        /// When Data is null, IsNewUser stays false and MergeFrom stays null.
        /// </summary>
        public LoginResponse(APIResponse response) : base(response.ToJSON())
        {
            if (response.Data == null)
            {
                return;
            }

            IsNewUser = response.Data["new_user"].AsBool;
            // MergeFrom is read from "mergeFrom" while the flag is read from "new_user", so the
            // two keys use different naming styles.
            MergeFrom = (string) response.Data["mergeFrom"];
        }

        public string MergeFrom { get; private set; }
        public bool IsNewUser { get; private set; }
    }
}
