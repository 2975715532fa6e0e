using System.Collections.Generic;
using Platform.Utility;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// Interstitial pages shown in the device's web view, as the settings popup's daily news button shows them
	/// (SettingsPopupControl.ClickDailyRewards: ShowCurrentDailyNews, then PlayInterstitial).
	/// </summary>
	public class MarketingTests
	{
		[Fact]
		public void TheDailyNewsShownAndClosedEndsTheMarketingAsWatched()
		{
			MarketingManager marketing = MarketingManager.Instance;
			GameRig.SetField(marketing, "m_cid", "news-reader");
			List<bool> finished = new List<bool>();
			marketing.OnMarketingFinished += a_watched => finished.Add(a_watched);
			try
			{
				GameRig.RunFrames(1);
				Assert.True(marketing.ShowCurrentDailyNews());
				Assert.True(marketing.PlayInterstitial());
				GameRig.RunFrames(5);
				Assert.Empty(finished);

				// The device's back key closes the page, the last one.
				Input.PressKey(KeyCode.Escape);
				GameRig.RunUntil(() => finished.Count > 0);
				Assert.Equal(new[] { true }, finished);
				Assert.False(News.IsNewsFresh("news-reader"));
			}
			finally
			{
				News.Delete("news-reader");
				Leftovers.EndCoreManagers();
				Object.DestroyImmediate(InterstitialManager.Instance.gameObject);
			}
		}
	}
}
