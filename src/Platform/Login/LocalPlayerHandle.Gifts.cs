using System.Collections.Generic;
using System.Linq;

namespace Platform.Login
{
	/// <summary>
	/// Friend gifts: collecting the gifts friends sent and sending gifts to friends, through the
	/// friends service. As with the other relationship requests, the local lists and gift stats are
	/// updated first and put back if the service refuses.
	/// </summary>
	public partial class LocalPlayerHandle
	{
		/// <summary>
		/// Collects the gifts waiting from a_fromFriend (or from every friend when null) of the type
		/// a_giftName (or of every type when null).
		/// </summary>
		private System.Collections.IEnumerator CollectPendingGifts(IAuthUser a_fromFriend, string a_giftName, RequestCallback OnComplete)
		{
			string friendID = null;
			if (a_fromFriend != null)
			{
				if (a_fromFriend.playerHandle == null || string.IsNullOrEmpty(a_fromFriend.playerHandle.id))
				{
					LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.MissingRequired);
					yield break;
				}
				friendID = a_fromFriend.playerHandle.id;
			}

			// Takes the matching gifts out of the mailbox, remembering them to put back on failure.
			Dictionary<string, List<string>> taken = new Dictionary<string, List<string>>();
			foreach (KeyValuePair<string, List<string>> pair in m_receivedGifts.ToArray())
			{
				if (friendID != null && pair.Key != friendID)
					continue;
				List<string> gifts = pair.Value.Where(a_gift => a_giftName == null || a_gift == a_giftName).ToList();
				if (gifts.Count == 0)
					continue;
				taken[pair.Key] = gifts;
				List<string> left = pair.Value.Where(a_gift => a_giftName != null && a_gift != a_giftName).ToList();
				if (left.Count == 0)
					m_receivedGifts.Remove(pair.Key);
				else
					m_receivedGifts[pair.Key] = left;
			}

			if (taken.Count == 0)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}

			Dictionary<string, int> collected = CountByType(taken.Values);
			foreach (KeyValuePair<string, int> type in collected)
				this.ModifyGiftStats(type.Key, type.Value, SocialGiftStats.ModifyQuantityReceived);
			if (LocalPlayerHandle.OnFriendListUpdated != null) LocalPlayerHandle.OnFriendListUpdated();

			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;

				formData.AddField("cid", cid);
				if (friendID != null)
					formData.AddField("playerId", friendID);
				if (a_giftName != null)
					formData.AddField("giftName", a_giftName);

				string url = FRIENDS_SERVICE_URL + "collectSocialGifts";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);

				while (t.isDone == false)
					yield return null;

				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "collectSocialGifts", out response);

				// post-restore failed results
				if (status != PlayerHandleResult.Success)
				{
					foreach (KeyValuePair<string, List<string>> pair in taken)
					{
						List<string> gifts;
						if (!m_receivedGifts.TryGetValue(pair.Key, out gifts))
							m_receivedGifts[pair.Key] = gifts = new List<string>();
						gifts.AddRange(pair.Value);
						gifts.Sort();
					}
					foreach (KeyValuePair<string, int> type in collected)
						this.ModifyGiftStats(type.Key, -type.Value, SocialGiftStats.ModifyQuantityReceived);
					if (LocalPlayerHandle.OnFriendListUpdated != null) LocalPlayerHandle.OnFriendListUpdated();
				}

				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}

		/// <summary>
		/// Sends a gift of the type a_giftName (or of every type the player has stats for, when
		/// null) to each friend who has not been sent one yet.
		/// </summary>
		private System.Collections.IEnumerator SendSocialGift(string a_giftName, RequestCallback OnComplete)
		{
			string[] types = a_giftName != null ? new string[] { a_giftName } : m_giftStats.Keys.ToArray();

			// Records the new gifts as sent, remembering them to take back on failure.
			Dictionary<string, List<string>> sent = new Dictionary<string, List<string>>();
			foreach (string friendID in m_friends)
			{
				List<string> already;
				m_sentGifts.TryGetValue(friendID, out already);
				List<string> gifts = types.Where(a_type => already == null || !already.Contains(a_type)).ToList();
				if (gifts.Count == 0)
					continue;
				sent[friendID] = gifts;
				if (already == null)
					m_sentGifts[friendID] = already = new List<string>();
				already.AddRange(gifts);
				already.Sort();
			}

			if (sent.Count == 0)
			{
				LocalPlayerHandle.NotifyRequestComplete(OnComplete, PlayerHandleResult.Success);
				yield break;
			}

			Dictionary<string, int> counts = CountByType(sent.Values);
			foreach (KeyValuePair<string, int> type in counts)
				this.ModifyGiftStats(type.Key, type.Value, SocialGiftStats.ModifyNumSent);

			using (var noPoll = new LocalPlayerHandle.PauseRelationshipPolling())
			{
				UnityEngine.WWWForm formData = new UnityEngine.WWWForm();
				string cid = LoginIDs.CID;

				formData.AddField("cid", cid);
				if (a_giftName != null)
					formData.AddField("giftName", a_giftName);

				string url = FRIENDS_SERVICE_URL + "sendSocialGifts";
				var t = OBMELIO.RequestContentsWithTransaction(url, cid, formData, -1f, null, PreferredNetwork.UseDefault, false);

				while (t.isDone == false)
					yield return null;

				Newtonsoft.Json.Linq.JObject response = null;
				PlayerHandleResult status = PlayerHandle.ParseResponse(t, "sendSocialGifts", out response);

				// post-restore failed results
				if (status != PlayerHandleResult.Success)
				{
					foreach (KeyValuePair<string, List<string>> pair in sent)
					{
						List<string> gifts = m_sentGifts[pair.Key];
						foreach (string gift in pair.Value)
							gifts.Remove(gift);
						if (gifts.Count == 0)
							m_sentGifts.Remove(pair.Key);
					}
					foreach (KeyValuePair<string, int> type in counts)
						this.ModifyGiftStats(type.Key, -type.Value, SocialGiftStats.ModifyNumSent);
				}

				LocalPlayerHandle.NotifyRequestComplete(OnComplete, status);
			}
		}

		private static Dictionary<string, int> CountByType(IEnumerable<List<string>> a_gifts)
		{
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (string gift in a_gifts.SelectMany(a_list => a_list))
			{
				int count;
				counts.TryGetValue(gift, out count);
				counts[gift] = count + 1;
			}
			return counts;
		}
	}
}
