using Newtonsoft.Json.Linq;

namespace Platform.Utility
{
	/// <summary>
	/// What the login reply tells of the account beyond its IDs, kept per CID: whether the server
	/// holds game data waiting for the player to accept or reject ("pendingData").
	/// </summary>
	public class LoginData
	{
		private const string PREFIX = "LoginData_";

		public bool PendingData;

		/// <summary>Null when the reply does not say.</summary>
		public static LoginData FromResponse(JObject a_response)
		{
			JToken pending = a_response["pendingData"];
			if (pending == null)
			{
				return null;
			}
			return new LoginData { PendingData = (bool)pending };
		}

		public static LoginData GetFromCID(string a_cid)
		{
			return JsonCache<LoginData>.GetFromCID(PREFIX, a_cid);
		}

		public bool SaveToStorage(string a_cid)
		{
			return JsonCache<LoginData>.SaveToStorage(this, PREFIX, a_cid);
		}
	}
}
