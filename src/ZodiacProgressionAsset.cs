/*
 * Configures zodiac rewards. ZodiacProgressionAsset holds a list of Zodiac entries plus a separate
 * list of item template IDs exposed as FirstNewGameItemRewards. Each Zodiac sets its reward type,
 * hero template, star count, item rewards, star map layout and localized description.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Zodiac
{
	[System.Serializable]
	public class ZodiacStarData
	{
		[SerializeField] private Vector2 m_starMapPosition;
		/// <summary>
		/// New star entries start at scale 1.
		/// </summary>
		[SerializeField] private float m_starScale = 1;

		public Vector2 MapPosition { get { return m_starMapPosition; } }

		public float StarScale { get { return m_starScale; } }
	}

	//Currently only support hero reward;
	public enum ZodiacType{
		Hero,
	}

	[SerializeField] private ZodiacType m_zodiacType;
	[SerializeField, TemplateIDField( typeof( HeroTemplateAsset ), "Hero Template", "Hero to display when zodiac complete" )] private int m_heroTemplateID;
	/// <summary>
	/// Stored apart from m_starData, so nothing here ties StarAmount to the number of star entries.
	/// </summary>
	[SerializeField] private int m_starAmount;
	[SerializeField, TemplateIDField(typeof(ItemAsset),"Item Rewards", "Item Rewards"),]
	private List<int> m_itemRewardsTID;
	/// <summary>
	/// Starts as an empty list so StarData is not null before anything is added.
	/// </summary>
	[SerializeField] private List<ZodiacStarData> m_starData = new List<ZodiacStarData>();

	[Header("UI Data")]
	[SerializeField] private LocalizationText m_zodiacDescription;

	public int StarAmount{ get { return m_starAmount; } }
	public List<int> ItemRewards { get { return m_itemRewardsTID; } }
	public List<ZodiacStarData> StarData { get { return m_starData; } }

	public ZodiacType ZodiacTypeReward { get { return m_zodiacType; } }

	public int HeroTemplateID { get { return m_heroTemplateID; } }

	public LocalizationText Description { get { return m_zodiacDescription; } }
}

public class ZodiacProgressionAsset : TemplateObject
{
	[SerializeField, TemplateIDField(typeof(ItemAsset), "Item Rewards", "Item Rewards")] private List<int> m_firstNewGameItemRewardsTID;
	[SerializeField] List<Zodiac> m_zodiacs;

	public List<int> FirstNewGameItemRewards { get { return m_firstNewGameItemRewardsTID; } }
	public List<Zodiac> Zodiacs { get { return m_zodiacs; } }

}
