using System.Collections.Generic;

/// <summary>
/// The pages the game opens in the device's web view (the daily news, marketing offers).
/// </summary>
public static class WebViewWrapper
{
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
