using System;
using UnityEngine;

namespace Platform.CrossPromo
{
	/// <summary>
	/// Individual persistent data item for tracking the state of an individual cross promotion.  Stores the
	/// state of the item, the number of times displayed, and the epoch time used in transition from inactive to
	/// active state.
	/// </summary>
	[Serializable]
	public class PromoPersistenceItem
	{
		/// <summary>
		/// Matched against the config promotion ID with an ordinal compare to link persisted state
		/// to its config entry.
		/// </summary>
		[SerializeField] public string m_promotionID				= null;				// a unique identifying string for this promotion
		
		[SerializeField] public PromotionState m_state;									// flag indicating if this promo is active or inactive
		/// <summary>
		/// Reset to 0 by PromoManager once the inactive period has passed.
		/// </summary>
		[SerializeField] public int m_triggerCount					= 0;				// number of times this promo has been triggered
		
		/// <summary>
		/// Zero means the promo has never been shown.
		/// </summary>
		[SerializeField] public double m_lastTriggerTimeSecs		= 0.0;				// epoch time of last trigger
	}
}
