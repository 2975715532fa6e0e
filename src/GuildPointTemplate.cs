/*
 * Template data for guild points: the points earned per star, the text and icon shown when points
 * are handed out as a reward, and a list of point thresholds each tied to a loot entry.
 * GetGuildPointDisplayData formats the name with the quantity and pairs the description with an
 * icon taken from the local guild banner when one is loaded. ClaimRewards walks the tiers, creates
 * each reward whose threshold the total reaches, and shows all the earned items together in one
 * popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.LootTables;

public class GuildPointTemplate : TemplateObject
{
	[Serializable]
	public class RewardTier
	{
		[SerializeField]
		private int m_pointsNeeded;
		[SerializeField]
		private LootEntrySKU m_reward;
		[SerializeField]
		private LocalizationText m_description = new LocalizationText();

		public int PointsNeeded
		{
			get { return m_pointsNeeded; }
		}

		public LootEntrySKU Reward
		{
			get { return m_reward;}
		}

		public LocalizationText RewardDescription
		{
			get { return m_description; }
		}
	}

	[Header("Earned Points")]
	[SerializeField]
	[Tooltip("Points earned for earning a star")]
	private int m_starPoints;

	[Header("Display Data")]
	[SerializeField]
	[Tooltip("Text to use when handing out guild points as a reward")]
	private LocalizationText m_guildPointName;
	[SerializeField]
	[Tooltip("Description to use when handing out guild points as a reward")]
	private LocalizationText m_guildPointDescription;
	[SerializeField]
	[Tooltip("Default icon to use when handing out guild points as a reward")]
	private Sprite m_defaultGuildPointIcon;

	[Header("Rewards")]
	[SerializeField]
	[Tooltip("List of Loot to give out based on progress made in Time Gate")]
	private List<RewardTier> m_rewardTiers;

	public int StarPoints
	{
		get { return m_starPoints; }
	}

	public Sprite GuildPointSprite
	{
		// A new Sprite is built on every read, covering the whole banner texture with a centred
		// pivot; when no banner is loaded, the default icon is used instead.
		get
		{
			Texture2D guildBanner = EverGuildManager.Instance().LocalGuildBanner;
			if(guildBanner != null)
			{
				return Sprite.Create(guildBanner, 
				                     new Rect(0f, 0f, guildBanner.width, guildBanner.height), 
				                     new Vector2(0.5f, 0.5f));
			}
			else
			{
				return m_defaultGuildPointIcon;
			}
		}
	}

	public System.Collections.Generic.IList<RewardTier> RewardTiers
	{
		// AsReadOnly wraps the list, so callers can read the tiers but cannot add or remove them.
		get { return m_rewardTiers.AsReadOnly(); }
	}

	public CommonDisplayData GetGuildPointDisplayData(int a_quantity)
	{
		CommonDisplayData displayData = new CommonDisplayData();

		L10N.MadlibBlock madLib = new L10N.MadlibBlock();
		// COUNT supplies the quantity to the name text's format, so a quantity of 50 is written
		// into the displayed name.
		madLib.AddArg<int>("COUNT", a_quantity);

		displayData.m_name = m_guildPointName.GetStringWithFormat(madLib);
		displayData.SetGuildPoint(m_guildPointDescription, GuildPointSprite);

		return displayData;
	}

	public void ClaimRewards(int a_totalPoints)
	{
		//I decided doing anything with the returning list of Converted SKUs wasn't crucial because we can get
		//account updates to notify us of what we can and can't do, we just do a button check and ensure
		//that the player can conceivably purchase (or receive) what we're telling them they get
		List<CommonDisplayData> rewardsEarned = new List<CommonDisplayData>();

		// Example: with tiers needing 100, 250 and 500 points and a total of 250, the first two
		// rewards are created and the third is skipped; a total exactly equal to a threshold
		// counts.
		foreach(RewardTier rewardTier in m_rewardTiers)
		{
			if(rewardTier == null)
			{
				continue;
			}

			if(a_totalPoints >= rewardTier.PointsNeeded && rewardTier.Reward != null)
			{
				// Create runs even when no store creator exists for the key; only the popup list
				// depends on finding a creator.
				rewardTier.Reward.Create();

				EverStoreCreator storeCreator = EverStoreManager.GetCreator(rewardTier.Reward.Key);
				if(storeCreator != null)
				{
					storeCreator.SetQuantity(rewardTier.Reward.Quantity);
					// Only the first display entry from each creator is added to the popup list.
					rewardsEarned.Add(storeCreator.GetDisplayData()[0]);
				}
			}
		}

		// No popup is opened when no tier was reached or no creator was found.
		if(rewardsEarned.CountOrZero() > 0)
		{
			RandomItemPackPopUp popup = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.GUILD);
			if(popup != null && rewardsEarned.CountOrZero() > 0)
			{
				popup.Init(rewardsEarned);
			}
		}
	}
}
