/*
 * Defines a ScriptableObject template, creatable from the asset menu and registered as an ETL
 * object type, that holds a list of cross-promotion entries. Each entry carries a promotion ID and
 * state, a main art prefab by template ID, trigger and timing numbers, store identifiers, and
 * lists of sub-art and analytics items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform;
using Platform.UI;
using Platform.Logging;

namespace Platform.CrossPromo
{
	[CreateETLObjectType("PromoConfigurationData")]
	[CreateAssetMenu(menuName = "ScriptableObjects/Cross Promo Configuration Data")]
	[Serializable]
	public class PromoConfigurationData : TemplateObject
	{
		[SerializeField]
		public List<PromoConfigurationItem> m_promoItems = new List<PromoConfigurationItem>();
	}

	[Serializable]
	public class PromoConfigurationItem
	{
		[SerializeField]
		public string					m_promotionID;

		[SerializeField]
		public PromotionState			m_state;

		[SerializeField]
		[TemplateIDField(typeof(GameObject), "Main Art Prefab", "Main Art Prefab")]
		public int						m_mainArtTID;

		[SerializeField]
		public int						m_triggerCount;

		[SerializeField]
		public int						m_inactiveTimeSeconds;

		[SerializeField]
		public string					m_bundleID;

		[SerializeField]
		public string					m_itunesID;

		[SerializeField]
		public int						m_timeBetweenTriggers;

		[SerializeField]
		public List<PromoSubArtItem>	m_subArts = new List<PromoSubArtItem>();

		[SerializeField]
		public List<PromoAnalyticItem>  m_analyticInfo = new List<PromoAnalyticItem>();
	}
}
