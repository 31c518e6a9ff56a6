/*
 * Holds an access token and a reg key, written to JSON as accessToken and regKey. ToString joins
 * the two with padding pipes, and the string constructor reverses this by splitting on pipes and
 * taking the first and last parts.
 */
using System;
using Newtonsoft.Json;
using System.Linq;

namespace Jalsalix.Utility
{
    [JsonObject(MemberSerialization.OptIn)]
    public class UserData
    {
        private const char delimeter = '|';
        private const int ByteLength = 16;

        public UserData()
        {
        }

        /// <summary>
        /// For "abc|||xyz" the split gives "abc", "", "", "xyz", so AccessToken is "abc" and RegKey
        /// is "xyz"; text with no pipe sets both to the same value, and a token holding a pipe is
        /// cut short.
        /// </summary>
        public UserData(string str)
        {
            if (str != null)
            {
                string[] result = str.Split(delimeter);
                if (result.Length > 0)
                {
                    // An empty first or last part leaves that property null.
                    if (result[0] != string.Empty)
                        AccessToken = result[0];
                    if (result[result.Length - 1] != string.Empty)
                        RegKey = result[result.Length - 1];
                }
            }
        }
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("regKey")]
        public string RegKey { get; set; }

        public override string ToString()
        {
            int totalLength = (AccessToken?.Length ?? 0) + (RegKey?.Length ?? 0);
            // Pads with 1 to 16 delimiters so the total length is a multiple of 16, e.g. lengths
            // 10+3=13 give 3 pipes; a null part is written as empty.
            int charCountByNeeded = ByteLength - totalLength % ByteLength;

            return AccessToken + String.Concat(Enumerable.Repeat(delimeter, charCountByNeeded)) + RegKey;
        }
    }
}
