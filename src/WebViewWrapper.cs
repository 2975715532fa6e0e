// Stands in for the device's web view (the pages the game opens in it, the daily news and marketing offers): it
// loads each page from its URL, posting the page's fields, logs it, and keeps it open until the device's back key.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pages the game opens in the device's web view (the daily news, marketing offers).
/// </summary>
public static class WebViewWrapper
{
	/// <summary>
	/// Shows a page until the device's back key closes it. A page whose address has one of the page's link schemes is
	/// not loaded but handed to a_onSchemeLink, as the web view hands back a link to such a scheme.
	/// </summary>
	public static IEnumerator Show(WebViewData a_page, Action<string> a_onSchemeLink)
	{
		int schemeEnd = a_page.m_url.IndexOf("://");
		if (schemeEnd > 0 && a_page.m_urlSchemes.Contains(a_page.m_url.Remove(schemeEnd)))
		{
			a_onSchemeLink(a_page.m_url);
			yield break;
		}

		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> field in a_page.m_postData)
		{
			form.AddField(field.Key, field.Value);
		}
		WWW page = a_page.m_postData.Count > 0 ? new WWW(a_page.m_url, form) : new WWW(a_page.m_url);
		bool logged = false;
		while (!Input.GetKeyDown(KeyCode.Escape))
		{
			if (page.isDone && !logged)
			{
				Debug.Log(string.Format("[WebView] {0}: {1}", a_page.m_url, page.error ?? page.bytes.Length + " bytes"));
				logged = true;
			}
			yield return null;
		}
		Debug.Log("[WebView] closed " + a_page.m_url);
	}

	public class WebViewData
	{
		public string m_url;

		/// <summary>
		/// Fields posted with the page request.
		/// </summary>
		public Dictionary<string, string> m_postData = new Dictionary<string, string>();

		/// <summary>
		/// Link schemes (such as "iap" or "shop") that the page hands back to the game instead of following.
		/// </summary>
		public List<string> m_urlSchemes = new List<string>();

		/// <summary>
		/// Posts the player's contact id with the page, as the monetization requests do.
		/// </summary>
		public void AddDefaultPostData()
		{
			m_postData["cid"] = LoginIDs.CID;
		}

		public void AddURLSchemeData(string a_scheme)
		{
			if (!m_urlSchemes.Contains(a_scheme))
			{
				m_urlSchemes.Add(a_scheme);
			}
		}
	}
}
