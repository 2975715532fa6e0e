/*
 * Checks whether the server answers by requesting the login URL with "ping" appended on a
 * coroutine, then records the reply's status code and message. Ping starts the work, and callers
 * poll IsDone and then read IsSuccessful, Result and ResultMsg. m_running makes a second Ping
 * return without effect while one is in flight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class PingService
{
    // Fields
    private bool m_isDone = false;
    private bool m_running = false;
    /// <summary>
    /// Status code from the server reply, where -1 means no reply was parsed and only 0 counts as
    /// success.
    /// </summary>
    private int m_result;
    private string m_resultMsg;
    /// <summary>
    /// Static, so the URL is built once and shared by every instance.
    /// </summary>
    private static string sm_serviceURL;

    // Properties
    public bool IsDone
    {
        get { return m_isDone; }
    }

    public bool IsSuccessful
    {
        get { return m_result == 0; }
    }

	public int Result
	{
		get { return m_result; }
	}

	public string ResultMsg
    {
        get { return m_resultMsg; }
    }

    // Methods
    public void Ping() 
	{
        if (m_running)
        {
            return;
        }

        // With always-offline set, the call completes at once as a failure and sends no request.
        if (ApplicationSettings.Instance().GetValue<bool>("OBMELIO.AlwaysOffline"))
        {
            m_isDone = true;
            m_result = -1;
            return;
        }

        m_isDone = false;
        m_running = true;
        // Set to -1 so that IsSuccessful stays false unless a parsed reply sets status 0.
        m_result = -1;

        Runnable.Run(PingInternal (), "PingServiceInternal");
    }
    
    private IEnumerator PingInternal()
    {
		if (string.IsNullOrEmpty(sm_serviceURL))
        {
            sm_serviceURL = ClientConfig.Instance().Get<string>("LoginURL") + "ping";
        }

        OBMELIO.Request request = OBMELIO.RequestContents(
            sm_serviceURL, 
            null, 
            10.0f);

        // Polls once per frame until the request reports it is done.
        while (!request.isDone)
        {
            yield return null;
        }

        if (request.Status == OBMELIO.Status.Success)
        {
            JObject data = request.json;
            if (data != null)
            {
                m_result = data.Value<int>("status");
                if (m_result != 0)
                {
                    m_resultMsg = data.Value<string>("statusMessage");
                }
            }
            else
            {
                // m_result keeps its -1 here, so the ping counts as failed.
                m_resultMsg = "Failed to parse response";
            }
        }
        else 
        {
            m_resultMsg = String.Format("Ping failed, status({0})", request.Status);
        }   

        m_isDone = true;
        // Cleared after the results are stored, so a new Ping can start only once they are in
        // place.
        m_running = false;
    }

    public override string ToString()
    {
        return string.Format("PingService - IsDone[{0}] IsSuccessful[{1}] Result[{2}] ResultMsg[{3}]", this.IsDone, this.IsSuccessful, this.Result, this.ResultMsg);
    }
}
