using Newtonsoft.Json.Linq;

namespace Platform.Utility
{
	/// <summary>
	/// How the account is monetized, from the "monetization" object of the login reply, kept per
	/// CID: whether the player has paid, whether ads are shown, and how many decisions apart.
	/// </summary>
	public class MonetizationData
	{
		private const string PREFIX = "MonetizationData_";

		public bool PaidUser;
		public bool ShowAds = true;
		public int AdInterval;

		/// <summary>Null when the reply has no monetization object.</summary>
		public static MonetizationData FromResponse(JObject a_response)
		{
			JObject monetization = a_response["monetization"] as JObject;
			if (monetization == null)
			{
				return null;
			}
			MonetizationData data = new MonetizationData();
			data.PaidUser = monetization.Value<bool?>("paidUser") ?? data.PaidUser;
			data.ShowAds = monetization.Value<bool?>("showAds") ?? data.ShowAds;
			data.AdInterval = monetization.Value<int?>("adInterval") ?? data.AdInterval;
			return data;
		}

		public static MonetizationData GetFromCID(string a_cid)
		{
			return JsonCache<MonetizationData>.GetFromCID(PREFIX, a_cid);
		}

		public bool SaveToStorage(string a_cid)
		{
			return JsonCache<MonetizationData>.SaveToStorage(this, PREFIX, a_cid);
		}
	}
}
