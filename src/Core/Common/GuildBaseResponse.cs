/*
 * Holds the result of a guild operation: an error code fixed at construction and an optional
 * numeric status and message set later through SetStatus. Json.NET opt-in serialization writes
 * only the three properties marked JsonProperty.
 */
using Newtonsoft.Json;

namespace Core.Common {
    [JsonObject(MemberSerialization.OptIn)]
    public class GuildBaseResponse {

        public GuildBaseResponse(GuildErrorCode a_code) {
            ErrorCode = a_code;
            StatusCode = 0;
            StatusMessage = string.Empty;
        }

        [JsonProperty] public GuildErrorCode ErrorCode { get; private set; }
		[JsonProperty] public int StatusCode { get; private set; }
		[JsonProperty] public string StatusMessage { get; private set; }

		public override string ToString()
		{
			string str = "GuildErrorCode: " + ErrorCode;
			// Zero means no status was set, so the text then shows only the error code.
			if (StatusCode != 0)
			{
				str += ", StatusCode: " + StatusCode;
				str += ", StatusMessage: " + StatusMessage;
			}

			return str;
		}

		public void SetStatus(int a_statusCode, string a_statusMessage)
		{
			StatusCode = a_statusCode;
			StatusMessage = a_statusMessage;
		}
    }
}
