/*
 * Talks to the leaderboard service: it reports scores, loads the scores a Leaderboard asks for,
 * and loads the featured board. Each public call starts a coroutine through Runnable. The
 * coroutine builds a form that begins with the player's cid and posts it through OBMELIO as a
 * transaction for the logged-in account. It then polls isDone until the request ends, and
 * ParseResponse turns the answer into a JObject, or null on failure. Reports share m_backup:
 * unsent scores are saved there and loaded again to go out with the next report. Callbacks learn
 * only success or failure, not the reason.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Login;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Logger = Platform.Logging.Logger;

namespace Platform.Leaderboards
{
	/// <summary>
	/// The client of the leaderboard service at "LeaderboardURL" of the ClientConfig. Each request
	/// is a form posted to an endpoint under that URL ("reportScores", "loadScores",
	/// "loadFeaturedLeaderboard") and answered with JSON whose "status" is 0 on success. Scores
	/// that could not be sent wait in the backup file and go out with the next report.
	/// </summary>
	public class LeaderboardManager
	{
		private const string SUBSYSTEM = "Leaderboards";

		/// <summary>
		/// Holds the scores whose report never reached the service; only ReportScoreCR reads and
		/// rewrites it.
		/// </summary>
		private LeaderboardBackupFile m_backup = new LeaderboardBackupFile();

		public static LeaderboardManager Instance()
		{
			return Singleton<LeaderboardManager>.Instance();
		}

		public static DateTime DateTimeFromMS(double a_milliseconds)
		{
			return a_milliseconds.TryParseUTC();
		}

		public static double MSFromDateTime(DateTime a_date)
		{
			return a_date.ToUnixMS();
		}

		public Leaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		public void ReportScore(long a_score, string a_leaderboardID, Action<bool> a_callback)
		{
			// The date is taken at the call, in UTC, as the time the score was made.
			ScoreData score = new ScoreData();
			score.leaderboardID = a_leaderboardID;
			score.value = a_score;
			score.date = DateTime.UtcNow;
			ReportScore(score, a_callback);
		}

		/// <summary>
		/// A score that is not valid (see ScoreData.Valid) is refused at once with false.
		/// </summary>
		public void ReportScore(ScoreData a_score, Action<bool> a_callback)
		{
			if (!ScoreData.Validate(a_score))
			{
				Logger.LogError(SUBSYSTEM, "ReportScore - invalid score " + a_score);
				// The callback still runs, so a caller waiting on it is not left hanging.
				Notify(a_callback, false);
				return;
			}
			Runnable.Run(ReportScoreCR(a_score, a_callback), "LeaderboardReportScore");
		}

		/// <summary>
		/// Loads the scores that a_board's settings ask for and adds them to it. a_scoreCallback gets
		/// all the board's scores, those of earlier loads too, with the users of this load loaded.
		/// </summary>
		public void LoadScores(Leaderboard a_board, Action<bool> a_successCallback, Action<IScore[]> a_scoreCallback)
		{
			// Set before the coroutine starts, so the caller sees it at once; LoadScoresCR clears
			// it whether the load succeeds or fails.
			a_board.loading = true;
			Runnable.Run(LoadScoresCR(a_board, a_successCallback, a_scoreCallback), "LeaderboardLoadScores");
		}

		public void LoadFeaturedLeaderboard(FeaturedLeaderboard a_board)
		{
			Runnable.Run(LoadFeaturedLeaderboardCR(a_board), "LeaderboardLoadFeatured");
		}

		private IEnumerator ReportScoreCR(ScoreData a_score, Action<bool> a_callback)
		{
			string url = ServiceURL("reportScores");
			if (url == null)
			{
				Notify(a_callback, false);
				yield break;
			}

			// Scores kept from earlier reports that could not be sent go out with this one.
			List<ScoreData> scores = m_backup.Load() ?? new List<ScoreData>();
			// The new score goes after the kept ones, so a report with two kept scores sends three
			// entries.
			scores.Add(a_score);

			JArray list = new JArray();
			foreach (ScoreData score in scores)
			{
				JObject entry = new JObject();
				entry["leaderboardName"] = score.leaderboardID;
				entry["score"] = score.value;
				entry["xp"] = score.experience;
				// Whole milliseconds as text: F0 rounds away the fraction, so 1500.7 ms is sent as
				// "1501".
				entry["timestamp"] = MSFromDateTime(score.date).ToString("F0");
				list.Add(entry);
			}
			WWWForm form = NewForm();
			// All scores travel in one field as a compact JSON array string.
			form.AddField("scores", list.ToString(Formatting.None));

			// As a transaction, it ends with TransactionCanceled if another account logs in before
			// it is sent.
			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(url, LoginIDs.CID, form);
			while (!request.isDone)
			{
				yield return null;
			}

			// Only scores that never reached the service are kept; an answered refusal drops them.
			switch (request.Status)
			{
				// NetworkError and Timeout mean no answer came, and Offline and QueueFull mean
				// nothing was sent. TransactionCanceled falls through with the answered statuses,
				// so those scores are not saved either.
				case OBMELIO.Status.NetworkError:
				case OBMELIO.Status.Timeout:
				case OBMELIO.Status.Offline:
				case OBMELIO.Status.QueueFull:
					m_backup.Save(scores);
					break;
			}
			// Success needs both a Success status and a status of 0 in the answer's JSON.
			Notify(a_callback, ParseResponse(request, "reportScores") != null);
		}

		private IEnumerator LoadScoresCR(Leaderboard a_board, Action<bool> a_successCallback, Action<IScore[]> a_scoreCallback)
		{
			WWWForm form = NewForm();
			// Enum settings are sent as their integer values.
			form.AddField("serviceType", (int)a_board.serviceType);
			form.AddField("requestType", (int)a_board.requestType);
			AddField(form, "leaderboardName", a_board.id);
			AddField(form, "leaderboardCategory", a_board.categories);
			form.AddField("timeSlice", a_board.timeSlice);
			form.AddField("min", a_board.requestRange.Min.ToString());
			form.AddField("max", a_board.requestRange.Max.ToString());
			form.AddField("count", a_board.requestRange.Count);
			form.AddField("contextPadding", a_board.contextPadding);
			AddFriendFields(form, a_board.includeKIFriends, a_board.includeAuthenticatorFriends, a_board.includeRecommendedFriends);
			AddField(form, "includedPlayers", a_board.includedPlayers);
			AddField(form, "excludedPlayers", a_board.excludedPlayers);
			form.AddField("guildRequest", a_board.isGuildRequest.ToJavaBool());
			AddField(form, "primaryGuildId", a_board.primaryGuildId);
			form.AddField("useMostRecentScore", a_board.useMostRecentScore.ToJavaBool());

			JObject response = null;
			// An iterator cannot return a value, so the answer comes back through this closure
			// into response.
			yield return Request("loadScores", form, a_result => response = a_result);

			// With no answer this list is empty, so a failed load adds nothing to the board.
			List<ScoreData> scores = ParseScores(response, "scores");
			foreach (ScoreData score in scores)
			{
				a_board.AddScore(score);
			}
			if (response != null)
			{
				// Users are loaded only for this load's scores, and only after a successful
				// answer.
				yield return LoadUsers(scores);
			}

			// loading is cleared before the callbacks run, so they see the board as settled.
			a_board.loading = false;
			Notify(a_successCallback, response != null);
			if (a_scoreCallback != null)
			{
				a_scoreCallback(a_board.scores);
			}
		}

		private IEnumerator LoadFeaturedLeaderboardCR(FeaturedLeaderboard a_board)
		{
			WWWForm form = NewForm();
			form.AddField("requestType", (int)a_board.RequestType);
			form.AddField("contextPadding", a_board.ContextPadding);
			form.AddField("useMostRecentScore", a_board.UseMostRecentScore.ToJavaBool());
			AddFriendFields(form, a_board.IncludeKIFriends, a_board.includeAuthenticatorFriends, a_board.includeRecommendedFriends);

			JObject response = null;
			yield return Request("loadFeaturedLeaderboard", form, a_result => response = a_result);

			if (response != null)
			{
				a_board.id = response.Value<string>("leaderboardName");
				a_board.timeSlice = (TimeSlice)response.Value<string>("timeSlice");
				// Both lists are appended to, so any scores already in them stay beside the new
				// ones.
				a_board.TopRankedScores.AddRange(ParseScores(response, "topRanked"));
				a_board.PlayerWithContext.AddRange(ParseScores(response, "playerWithContext"));
				// The users of both lists are loaded together in one wait.
				yield return LoadUsers(a_board.TopRankedScores.Concat(a_board.PlayerWithContext).ToList());
			}
			// Runs on failure too, with false, so the board learns that the load ended.
			a_board.OnLoadComplete(response != null);
		}

		/// <summary>
		/// Posts a_form to a_service and hands a_onAnswer the answer, or null when there is none to
		/// use (no URL set, not sent, or a failed status).
		/// </summary>
		private IEnumerator Request(string a_service, WWWForm a_form, Action<JObject> a_onAnswer)
		{
			string url = ServiceURL(a_service);
			if (url == null)
			{
				a_onAnswer(null);
				yield break;
			}

			OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(url, LoginIDs.CID, a_form);
			while (!request.isDone)
			{
				yield return null;
			}
			a_onAnswer(ParseResponse(request, a_service));
		}

		private static IEnumerator LoadUsers(List<ScoreData> a_scores)
		{
			bool loaded = false;
			ScoreData.LoadUsers(a_scores, () => loaded = true);
			// Yields until ScoreData.LoadUsers calls back and sets loaded.
			yield return While.True(() => !loaded);
		}

		private static string ServiceURL(string a_service)
		{
			string baseURL = ClientConfig.Instance().Get<string>("LeaderboardURL", null);
			if (string.IsNullOrEmpty(baseURL))
			{
				Logger.LogError(SUBSYSTEM, a_service + " - no LeaderboardURL in the client config");
				return null;
			}
			// No separator is added, so the base must end with one: a base ending in "/lb/" gives
			// ".../lb/loadScores".
			return baseURL + a_service;
		}

		private static JObject ParseResponse(OBMELIO.Request a_request, string a_service)
		{
			// Three checks run in turn: the request must end in Success, its body must parse as a
			// JSON object, and its status must be 0. Each failure logs and returns null.
			if (a_request.Status != OBMELIO.Status.Success)
			{
				Logger.LogError(SUBSYSTEM, string.Format("{0} failed with status {1}", a_service, a_request.Status));
				return null;
			}

			JObject response = a_request.json;
			if (response == null)
			{
				Logger.LogError(SUBSYSTEM, a_service + " failed with no response");
				return null;
			}

			int status = response.Value<int>("status");
			if (status != 0)
			{
				Logger.LogError(SUBSYSTEM, string.Format("{0} returned error: ({1}) {2}", a_service, status, response.Value<string>("statusMessage")));
				return null;
			}
			return response;
		}

		private static List<ScoreData> ParseScores(JObject a_response, string a_field)
		{
			List<ScoreData> scores = new List<ScoreData>();
			// A null answer, or a field that is missing or not an array, gives an empty list
			// rather than null.
			JArray list = a_response == null ? null : a_response[a_field] as JArray;
			if (list != null)
			{
				// Entries in the array that are not objects are skipped.
				foreach (JObject entry in list.OfType<JObject>())
				{
					scores.Add(ScoreData.CreateFromJSON(entry));
				}
			}
			return scores;
		}

		private static WWWForm NewForm()
		{
			WWWForm form = new WWWForm();
			// Every service call identifies the player by the current login's cid.
			form.AddField("cid", LoginIDs.CID);
			return form;
		}

		private static void AddFriendFields(WWWForm a_form, bool a_includeKIFriends, IEnumerable<AuthenProvider> a_authenticatorFriends, bool a_includeRecommendedFriends)
		{
			a_form.AddField("includeKIFriends", a_includeKIFriends.ToJavaBool());
			if (a_authenticatorFriends != null)
			{
				// Providers are sent as a comma-joined list of their descriptions; an empty list
				// is left out by AddField.
				AddField(a_form, "authenticators", string.Join(",", a_authenticatorFriends.Select(a_provider => a_provider.GetDescription()).ToArray()));
			}
			a_form.AddField("includeRecommendedFriends", a_includeRecommendedFriends.ToJavaBool());
		}

		/// <summary>
		/// Fields without a value are left out of the form.
		/// </summary>
		private static void AddField(WWWForm a_form, string a_name, string a_value)
		{
			if (!string.IsNullOrEmpty(a_value))
			{
				a_form.AddField(a_name, a_value);
			}
		}

		private static void Notify(Action<bool> a_callback, bool a_success)
		{
			if (a_callback != null)
			{
				// Any callback may be null, so every result goes through this check.
				a_callback(a_success);
			}
		}
	}
}
