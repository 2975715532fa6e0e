/*
 * Fills one leaderboard tier panel. Init copies the tier's name, icon and colour, finds the client
 * bucket whose bracket minimum stars equal the tier's, and builds one player row per score in it.
 * If the local player's score is in that bucket, the tier opens and a coroutine scrolls the outer
 * ScrollRect to that row a frame later; otherwise the tier starts collapsed. ExpandTier and
 * ToggleTier show or hide the header and the row list together.
 */
using Platform.Utility;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardTierDisplay : MonoBehaviour
{
	[SerializeField]
	protected Text m_tierName;

	[SerializeField]
	protected Text m_starDisplayText;

	[SerializeField]
	protected Button m_standingTierButton;

	[SerializeField]
	protected GameObject m_headerPanel;

	[SerializeField]
	protected Image m_backgroundImage;

	[SerializeField]
	protected VerticalLayoutGroup m_playerEntryLayout;

	[SerializeField]
	protected Animator m_arrowAnimator;

	[TemplateIDField(typeof(GameObject), "Player Entry Prefab", "Prefab to load for each Leaderboard Player Entry")]
	[SerializeField]
	protected int m_playerEntryPrefab;

	/// <summary>
	/// Loaded on the first Init that has scores, then reused, so the prefab is fetched once per
	/// display.
	/// </summary>
	private GameObject m_playerEntryPrefabCache;

	public void Init(ScrollRect a_scrollRect, LeaderBoardTier a_tier)
	{
		this.m_tierName.text = a_tier.TierName;
		this.m_standingTierButton.GetComponent<Image>().sprite = a_tier.Icon;
		this.m_headerPanel.GetComponent<Image>().color = a_tier.TierColor;
		this.m_backgroundImage.GetComponent<Image>().color = a_tier.TierColor;
		// Buckets are matched to tiers only by minimum stars, and the first bucket with an equal
		// MinStars is used.
		EverLeaderboardBucket everLeaderboardBucket = MonoSingleton<GameClient>.Instance.Leaderboard.Buckets.Find((EverLeaderboardBucket bucket) => bucket.Bracket.MinStars == a_tier.MinStars);
		if (everLeaderboardBucket == null)
		{
			Platform.Logging.Logger.LogError("LEADERBOARD", "Failed to find a valid Leaderboard bucket with Minimum Stars (" + a_tier.MinStars + ")");
			// With no bucket, the star text, rows and expand state are left as they were, and
			// ChangeBucketCheck is not called.
			return;
		}
		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg<int>("MINSTARS", a_tier.MinStars);
		madlibBlock.AddArg<int>("MAXSTARS", a_tier.MaxStars);
		this.m_starDisplayText.text = a_tier.GetStarDisplayText(madlibBlock);
		if (everLeaderboardBucket.Scores.IsNullOrEmpty())
		{
			this.m_standingTierButton.interactable = false;
			// Hiding the arrow makes isActiveAndEnabled false, so ExpandTier skips the animator
			// for this empty tier.
			this.m_arrowAnimator.gameObject.SetActive(false);
		}
		else
		{
			this.m_standingTierButton.interactable = true;
			this.m_standingTierButton.gameObject.SetActive(true);
			if (this.m_playerEntryPrefabCache == null)
			{
				this.m_playerEntryPrefabCache = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(this.m_playerEntryPrefab, 1, AssetCacher.FlushMethod.Remove);
			}
			// Old rows are cleared so repeated Init calls don't stack entries. Rows follow Scores
			// order, so a child index equals a score index.
			this.m_playerEntryLayout.transform.DestroyAllChildren();
			foreach (EverLeaderboardScore current in everLeaderboardBucket.Scores)
			{
				LeaderBoardPlayerEntry playerEntry = UnityEngine.Object.Instantiate<GameObject>(this.m_playerEntryPrefabCache).GetComponent<LeaderBoardPlayerEntry>();
				playerEntry.transform.SetParent(this.m_playerEntryLayout.transform, false);
				playerEntry.Initialize(current);
			}
		}
		int localPlayerIndex = -1;
		if (MonoSingleton<GameClient>.Instance.Leaderboard.LocalUserScore != null)
		{
			// Matches on PlayerHandle id and skips scores without a handle; -1 means the local
			// player isn't in this tier.
			localPlayerIndex = everLeaderboardBucket.Scores.FindIndex((EverLeaderboardScore score) => score.PlayerHandle != null && score.PlayerHandle.id == MonoSingleton<GameClient>.Instance.Leaderboard.LocalUserScore.PlayerHandle.id);
		}
		if (localPlayerIndex > -1)
		{
			this.ExpandTier(true);
			base.StartCoroutine(this.FocusPlayerCR(localPlayerIndex, a_scrollRect));
		}
		else
		{
			this.ExpandTier(false);
		}
		MonoSingleton<GameClient>.Instance.ChangeBucketCheck();
	}

	private void OnDestroy()
	{
		if (this.m_playerEntryLayout != null)
		{
			this.m_playerEntryLayout.transform.DestroyAllChildren();
		}
	}

	private IEnumerator FocusPlayerCR(int a_playerIndex, ScrollRect a_scrollRect)
	{
		// Waits one frame so the layout group has placed the new rows before their positions are
		// read.
		yield return null;
		RectTransform tierParentTransform = base.transform.parent.GetComponent<RectTransform>();
		Vector2 parentSize = tierParentTransform.sizeDelta;
		if (parentSize.y < 0f)
		{
			yield break;
		}
		RectTransform playerTransform = this.m_playerEntryLayout.transform.GetChild(a_playerIndex) as RectTransform;
		RectTransform tierTransform = base.GetComponent<RectTransform>();
		RectTransform scrollTransform = a_scrollRect.GetComponent<RectTransform>();
		RectTransform layoutTransform = this.m_playerEntryLayout.GetComponent<RectTransform>();
		Vector2 playerPosition = playerTransform.anchoredPosition;
		// Sums the row, tier and layout offsets to get the row's depth. For example, y values of
		// -300, -500 and -50 give 850.
		float relativePosition = Mathf.Abs(playerPosition.y + tierTransform.anchoredPosition.y + layoutTransform.anchoredPosition.y);
		if (relativePosition < scrollTransform.rect.height)
		{
			yield break;
		}
		RectTransform contentTransform = scrollTransform.GetChild(0).GetComponent<RectTransform>();
		// One is the top and zero the bottom. For example, 850 in content 2000 high gives 1 -
		// 0.425 = 0.575.
		float offset = 1f - relativePosition / contentTransform.rect.height;
		a_scrollRect.verticalNormalizedPosition = offset;
	}

	public void ExpandTier(bool a_active)
	{
		this.m_headerPanel.SetActive(a_active);
		this.m_playerEntryLayout.gameObject.SetActive(a_active);
		if (this.m_arrowAnimator != null && this.m_arrowAnimator.isActiveAndEnabled)
		{
			this.m_arrowAnimator.SetBool("bOpen", a_active);
		}
	}

	public void ToggleTier()
	{
		// The header's active flag doubles as the expanded state.
		this.ExpandTier(!this.m_headerPanel.activeSelf);
	}
}
