/*
 * Sends batched analytics events to a server and tracks whether the connection is usable.
 * CheckStatus seeds m_active from network reachability and keeps following it. CreateRequest
 * builds the form, query string and URL and hands them to OBMELIO. HandleResponse reads the reply
 * and sets m_active by whether the server answered. The implicit bool conversion exposes m_active,
 * so callers can test the connection object directly before sending.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
  public class ServerConnection
  {
    public delegate void OnlineStatusCallback();

    private bool m_active;

    private string m_appID = string.Empty;

    private string m_appVersion = string.Empty;

    private string m_serverAddress = string.Empty;

    /// <summary>
    /// Left at the enum's default value when the constructor gets UseDefault. WiFiOnly makes mobile
    /// data count as offline.
    /// </summary>
    private PreferredNetwork m_preferredNetwork;

    [Obsolete("Mar. 29, 2017: Use ServerConnection(string, string, string, PreferredNetwork) instead.")]
    public ServerConnection(string a_serverAddress, string a_CID, string a_appID, string a_appVersion, PreferredNetwork a_preferredNetwork = PreferredNetwork.UseDefault)
      : this(a_serverAddress, a_appID, a_appVersion, a_preferredNetwork)
    {
    }

    public ServerConnection(string a_serverAddress, string a_appID, string a_appVersion, PreferredNetwork a_preferredNetwork = PreferredNetwork.UseDefault)
    {
      m_serverAddress = a_serverAddress;
      m_appID = a_appID;
      m_appVersion = a_appVersion;
      if (a_preferredNetwork != PreferredNetwork.UseDefault)
      {
        m_preferredNetwork = a_preferredNetwork;
      }
    }

    public void CheckStatus(OnlineStatusCallback OnStatusDetermined)
    {
      // The first status arrives through this callback, which updates m_active before notifying
      // the caller. The StatusChanged subscription then keeps m_active current on later changes.
      Reachability.Check(delegate(ReachabilityStatus a_status)
      {
        ConnectionStatusChanged(a_status);
        OnStatusDetermined?.Invoke();
      });
      Reachability.StatusChanged += ConnectionStatusChanged;
    }

    private void ConnectionStatusChanged(ReachabilityStatus a_status)
    {
      if (m_preferredNetwork == PreferredNetwork.WiFiOnly && a_status == ReachabilityStatus.Mobile_Full)
      {
        m_active = false;
      }
      else
      {
        // Any status other than these two leaves the connection inactive.
        m_active = (a_status == ReachabilityStatus.Mobile_Full || a_status == ReachabilityStatus.WiFi_Full);
      }
    }

    public OBMELIO.Request CreateRequest(List<Event> a_batch)
    {
      WWWForm form = new WWWForm();
      JObject root = new JObject();
      JArray events = new JArray();
      foreach (Event batchEvent in a_batch)
      {
        JObject entry = new JObject();
        // Each event becomes one object in the array, and an empty batch still sends an empty
        // events array.
        entry.Add(new JProperty("timestamp", batchEvent.m_timeStamp));
        entry.Add(new JProperty("clientSequence", batchEvent.m_sequenceId));
        entry.Add(new JProperty("eventType", batchEvent.m_formatType));
        entry.Add(new JProperty("eventData", batchEvent.m_jsonData));
        events.Add(entry);
      }
      root.Add(new JProperty("events", events));
      JsonSerializerSettings settings = new JsonSerializerSettings();
      // Date values are written in ISO 8601 form, and the whole payload travels as one form field
      // named data.
      settings.Converters.Add(new IsoDateTimeConverter());
      string value = JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.None, settings);
      form.AddField("data", value);
      return CreateRequest("logFlexEventBatch", form);
    }

    public OBMELIO.Request CreateRequest(string a_command, WWWForm a_form = null)
    {
      // Returns null while OBMELIO has no instance and is shutting down, so callers must handle a
      // null request.
      if (!Singleton<OBMELIO>.HasInstance && Singleton<OBMELIO>.ShuttingDown)
      {
        m_active = false;
        return null;
      }
      if (a_form == null)
      {
        a_form = new WWWForm();
      }
      string cid = LoginIDs.CID;
      // These fields are added to the caller's form object itself, not to a copy.
      a_form.AddField("cid", cid);
      a_form.AddField("appId", m_appID);
      a_form.AddField("appVersion", m_appVersion);
      string supportID = LoginIDs.SupportID;
      // The query string starts with "?" only if support ID is present, so region picks "?" or
      // "&". Example: "?supportId=x&region=y", or just "?region=y".
      string text = string.IsNullOrEmpty(supportID) ? string.Empty : $"?supportId={WWW.EscapeURL(supportID)}";
      string countryCodeFromSettings = OS.GetCountryCodeFromSettings();
      if (!string.IsNullOrEmpty(countryCodeFromSettings))
      {
        text += ((!string.IsNullOrEmpty(text)) ? "&region=" : "?region=");
        text += WWW.EscapeURL(countryCodeFromSettings);
      }
      // No separator is inserted, so m_serverAddress must end where the command name begins, for
      // example with a trailing slash.
      string url = m_serverAddress + a_command + text;
      OBMELIO.Request result;
      PreferredNetwork preferredNetwork = m_preferredNetwork;
      result = OBMELIO.RequestContentsWithTransaction(url, cid, a_form, -1f, null, preferredNetwork, false);
      return result;
    }

    public bool HandleResponse(OBMELIO.Request a_request)
    {
      // Reset first so every failure path below leaves the connection inactive.
      m_active = false;
      if (a_request.Status != OBMELIO.Status.Success)
      {
        Logger.LogStatus("Analytics", "Failed to contact server with error: " + a_request.Status);
        return false;
      }
      JObject json = a_request.json;
      if (json == null)
      {
        Logger.LogWarning("Analytics", "Connected to server but no response received");
        return false;
      }
      // Active as soon as any JSON reply arrives, even if its status then reports an error. A
      // reply with status 3 returns false but leaves m_active true.
      m_active = true;
      int value = json.Value<int>("status");
      if (value != 0)
      {
        Logger.LogError("Analytics", $"Request failed, error: ({value}) {json.Value<string>("statusMessage")}");
        return false;
      }
      return true;
    }

    public static implicit operator bool(ServerConnection a_connection)
    {
      // A null connection converts to false.
      return a_connection != null && a_connection.m_active;
    }
  }
}
