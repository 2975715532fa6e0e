// Stand-in for the game's server: the store service (ClientConfig StoreURL): the catalog, purchase checks, refunds, interstitial offers and promo codes.
using System.IO;
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Serves the store catalog of Data/Catalog.json, the interstitial offer page of each trigger
	/// event in Data/Offers.json and the promo code of each event in Data/PromoCodes.json. The
	/// billing service answers every purchase unpaid, so no receipt checks out and no order is
	/// fulfilled; there are no refunds.
	/// </summary>
	public sealed class StoreService
	{
		private const int NO_OFFER = 1112;
		private const int NO_CODE = 1116;

		private readonly Accounts m_accounts;

		public StoreService(Accounts a_accounts)
		{
			m_accounts = a_accounts;
		}

		private static JsonObject Data(string a_name)
		{
			return JsonNode.Parse(File.ReadAllText(GameServer.Shipped(a_name))).AsObject();
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			if (a_method != "getCatalog" && m_accounts.Find(a_call.Cid) == null)
			{
				return LoginService.InvalidAccount();
			}
			switch (a_method)
			{
				case "getCatalog":
					return GameServer.Ok(Data("Catalog.json"));
				case "verifyPurchase2":
				case "fulfillOrderV2":
					return new JsonObject { ["status"] = 1, ["statusMessage"] = "No paid order for this receipt" };
				case "pendingRefunds":
					return GameServer.Ok(new JsonObject { ["result"] = new JsonArray() });
				case "getInterstitialOffer":
					string url = (string)Data("Offers.json")[a_call.Field("event")];
					return url == null ? new JsonObject { ["status"] = NO_OFFER, ["statusMessage"] = "No offer" } : GameServer.Ok(new JsonObject { ["url"] = url });
				case "generateCodes":
					string code = (string)Data("PromoCodes.json")[a_call.Field("eventName")];
					return code == null ? new JsonObject { ["status"] = NO_CODE, ["statusMessage"] = "No code" } : GameServer.Ok(new JsonObject { ["code"] = code });
			}
			return null;
		}
	}
}
