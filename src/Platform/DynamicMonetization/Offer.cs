using Newtonsoft.Json.Linq;

namespace Platform.DynamicMonetization
{
	/// <summary>
	/// An interstitial offer the monetization server returns for a trigger event: the page to show.
	/// </summary>
	public class Offer
	{
		public string URL { get; private set; }

		/// <summary>
		/// Reads the offer from a status 0 answer; null when the answer names no page.
		/// </summary>
		public static Offer FromResponse(JObject a_response)
		{
			string url = a_response.Value<string>("url");
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}

			Offer offer = new Offer();
			offer.URL = url;
			return offer;
		}
	}
}
