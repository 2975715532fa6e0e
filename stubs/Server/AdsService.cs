// Stand-in for the game's server: the ad tracking service (ClientConfig TapjoyAdsURL): the offer id of an account's ad views and their completion.
using System.Text.Json.Nodes;

namespace StandInServer
{
	/// <summary>
	/// Starting an offer gives the account's offer id (its support id, which the ad network knows
	/// the player by); a completed offer is taken.
	/// </summary>
	public sealed class AdsService
	{
		private readonly Accounts m_accounts;

		public AdsService(Accounts a_accounts)
		{
			m_accounts = a_accounts;
		}

		public JsonNode Answer(Call a_call, string a_method)
		{
			Account account = m_accounts.Find(a_call.Cid);
			if (a_method != "startOfferV2" && a_method != "completeOfferV2")
			{
				return null;
			}
			if (account == null)
			{
				return LoginService.InvalidAccount();
			}
			return GameServer.Ok(a_method == "startOfferV2" ? new JsonObject { ["offerId"] = account.SupportId } : new JsonObject { ["result"] = "success" });
		}
	}
}
