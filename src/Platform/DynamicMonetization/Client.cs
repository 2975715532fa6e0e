/*
 * Sends two kinds of form posts to a monetization server and hands the parsed result to a caller's
 * callback. Initialize must run first: it stops any trigger request still running and reads the
 * server base URL from client config. PostTriggerEvent and PostPromoEvent each start a coroutine
 * under a named Runnable. Each coroutine posts the cid and event fields, waits for the request to
 * finish, then maps the response status to a success flag plus an optional Offer or PromoCode.
 * Instance returns the shared Singleton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Logging;
using Platform.Analytics;
using Platform.Utility;
using Logger = Platform.Logging.Logger;

namespace Platform.DynamicMonetization
{
	public class Client
	{
		/// <summary>
		/// Endpoint names are appended to this value with no separator, so any separator must
		/// already be part of the configured URL; it is null if the "StoreURL" key is absent.
		/// </summary>
		private string m_serverBaseURL;

		public delegate void OfferCallback(bool a_success, Offer a_triggeredOffer);
		public delegate void PromoCallback(bool a_success, PromoCode a_promo);

		public Client()
		{
		}

		public static Client Instance()
		{
			return Singleton<Client>.Instance();
		}

		[System.Obsolete("Mar. 30, 2017: Use Initialize() instead.")]
		public void Initialize(string a_cid)
		{
			Initialize();
		}

		public void Initialize()
		{
			// Only coroutines named "DynamicMonetizationClient" are stopped here; promo requests
			// run under "DynamicMonetizationClientPromo" and keep running.
			Runnable.Stop("DynamicMonetizationClient");
			m_serverBaseURL = ClientConfig.Instance().Get<string>("StoreURL", null);
		}

		public	void PostTriggerEvent(string a_trigger, OfferCallback a_callback)
		{
			// This runs under the same name that Initialize stops, so calling Initialize cancels a
			// pending trigger request and its callback never fires.
			Runnable.Run(PostTriggerEventWeb(a_trigger, a_callback), "DynamicMonetizationClient");
		}

		public	void PostPromoEvent(string a_eventName, PromoCallback a_callback)
		{
			Runnable.Run(PostPromoEventWeb(a_eventName, a_callback), "DynamicMonetizationClientPromo");
		}

		// Make a web request to the monetization server asking for an interstitial offer.
		IEnumerator PostTriggerEventWeb(string a_trigger, OfferCallback a_callback)
		{
			string sURL = m_serverBaseURL + "getInterstitialOffer";				

			WWWForm data = new WWWForm();

			// id - either log in id or device GUID
			string cid = LoginIDs.CID;
			data.AddField("cid", cid);
			// event - name of event
			data.AddField("event", a_trigger);
			data.AddField("eventCount", Platform.Utility.EventCounts.IncrementCount(cid, a_trigger));
			
			OBMELIO.Request req = OBMELIO.RequestContentsWithTransaction(sURL, cid, data);
			
			// Polls once per frame with no time limit, so the callback waits for however long the
			// request takes.
			while (!req.isDone)
			{
				yield return null;
			}

			// Value return
			Offer triggeredOffer = null;
			// Success starts as true and is cleared only for an unknown status, an unparsable body
			// or a failed request. Status 0 with no parsable offer, and statuses 1112 and 1113,
			// all report success with a null offer.
			bool success = true;

			// Check for and process errors
			if (req.Status == OBMELIO.Status.Success)
			{
				JObject resultObj = req.json;
				if (resultObj != null)
				{
					int status = resultObj.Value<int>("status");
					switch (status)
					{
						case 0:
							triggeredOffer = Offer.FromResponse(resultObj);
							if (triggeredOffer != null)
							{
								success = true;
								Singleton<Platform.Analytics.Analytics>.Instance().LogEvent("INTERSTITIALCOMPLETE", new object[] { true, "KI-DM" });
							}
							break;
						case 1112:
						case 1113:
							break;
						default:
							{
								string error = resultObj.Value<string>("statusMessage");
								Logger.LogError("Marketing", "PostTriggerEventWeb() failed, error:" + error);
								success = false;
							}
							break;
					}
				}
				else
				{
					Logger.LogError("Marketing", "PostTriggerEventWeb() failed to parse response: " + req.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Marketing", "PostTriggerEventWeb() failed, status:" + req.Status);
				success = false;
			}

			// Callback if applicable
			if (a_callback != null)
			{
				// The callback is reached on every path that gets past the wait, whether the
				// request failed or succeeded.
				a_callback(success, triggeredOffer);
			}
		}

		private	IEnumerator	PostPromoEventWeb(string a_eventName, PromoCallback a_callback)
		{
			string sURL = m_serverBaseURL + "generateCodes";
			
			WWWForm data = new WWWForm();
			
			// id - either log in id or device GUID
			string cid = LoginIDs.CID;
			data.AddField("cid", cid); 

			// event - name of event
			data.AddField("eventName", a_eventName);

			OBMELIO.Request req = OBMELIO.RequestContentsWithTransaction(sURL, cid, data);
			while (!req.isDone)
			{
				yield return null;
			}

			// Value return
			PromoCode   code = null;
			// This follows the same rule as the trigger request: status 0 with no parsable code,
			// or status 1116, 1117 or 202, reports success with a null code.
			bool        success = true;

			// Check for and process errors
			if (req.Status == OBMELIO.Status.Success)
			{
				JObject resultObj = req.json;
				if (resultObj != null)
				{
					int status = resultObj.Value<int>("status");
					switch (status)
					{
						case 0:
							code = PromoCode.FromResponse(resultObj);
							if (code != null)
							{
								success = true;
							}
							break;
		                case 1116:
		                case 1117:
		                case 202:
							break;
						default:
							{
								string error = resultObj.Value<string>("statusMessage");
								Logger.LogError("Marketing", "PostPromoEventWeb() failed, error:" + error);
								success = false;
							}
			                break;
					}
				}
				else
				{
					Logger.LogError("Marketing", "PostPromoEventWeb() failed to parse response: " + req.text);
					success = false;
				}
			}
			else
			{
				Logger.LogError("Marketing", "PostPromoEventWeb() failed, status:" + req.Status);
				success = false;
			}

			// Callback if applicable
			if (a_callback != null)
			{
				// Callers must handle a null code even when success is true.
				a_callback(success, code);
			}
		}
	}
}
