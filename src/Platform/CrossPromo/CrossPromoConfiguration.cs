/*
 * Serializable settings entries for cross promotion: a platform paired with an analytics URL, and
 * a tagged sub-art prefab referenced by template ID.
 */
using System;
using UnityEngine;
using Platform;
using Platform.UI;
using Platform.Logging;

namespace Platform.CrossPromo
{
	[Serializable]
	public class PromoAnalyticItem
	{
		[SerializeField]
		public string		m_platform;
		[SerializeField]
		public string		m_analyticURL;
	}

	[Serializable]
	public class PromoSubArtItem
	{
		[SerializeField]
		public string		m_tag;
		[SerializeField]
		[TemplateIDField(typeof(GameObject), "Sub Art Prefab", "Sub Art Prefab")]
		public int			m_subArtTID;
	}
}
