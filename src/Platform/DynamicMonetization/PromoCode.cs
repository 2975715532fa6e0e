using Newtonsoft.Json.Linq;

namespace Platform.DynamicMonetization
{
	/// <summary>
	/// A promo code the monetization server generates for an event, sent on to the player by mail.
	/// </summary>
	public class PromoCode
	{
		public string Code { get; private set; }

		/// <summary>
		/// Reads the code from a status 0 answer; null when the answer holds no code.
		/// </summary>
		public static PromoCode FromResponse(JObject a_response)
		{
			string code = a_response.Value<string>("code");
			if (string.IsNullOrEmpty(code))
			{
				return null;
			}

			PromoCode promo = new PromoCode();
			promo.Code = code;
			return promo;
		}
	}
}
