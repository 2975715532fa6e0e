using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platform.CrossPromo
{
	/// <summary>
	/// PromoPersistenceData is the serializable persistent data state for the cross-promotions
	/// Contains the state of each of the possible cross-promo items such as number of times triggered
	/// and the last time the promotion was triggered.
	/// </summary>
	[Serializable]
	public class PromoPersistenceData
	{
		/// <summary>
		/// Initialized here so freshly created data and data loaded without this field both give a
		/// usable list.
		/// </summary>
		[SerializeField] public List<PromoPersistenceItem>m_promoItems	= new List<PromoPersistenceItem>();
	}
}
