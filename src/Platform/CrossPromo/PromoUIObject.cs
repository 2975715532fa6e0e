using UnityEngine;
using Platform.Utility;
using Platform.Logging;

namespace Platform.CrossPromo
{
	/// <summary>
	/// A component that allows 2D or 3D artwork for promos to be clicked and redirected to the iTunes store.
	/// 
	/// Since this requires an underlying collider to detect the mouse down -> any artwork has to be 3D.  
	/// If the art is 2D there can be a quad added to the 3D hierarchy with the PromoUIObject component attached.
	/// 
	/// When the artwork is clicked, it redirects the user to the iTunes store (or other android store) for the promo
	/// item, then disables the promo, so it will no longer be shown in the game.  The PromoPersistenceItem will keep
	/// track of how may times it has been shown and the last time shown.  Currently no state or reporting is done on
	/// when or how many times a user has clicked a promo.
	/// </summary>
	public class PromoUIObject : MonoBehaviour 
	{
		public delegate void OnClickDelegate();
		
		public string PromoID								{ get; set; }
		public OnClickDelegate OnClickCallback				{ get; set; }
		public float DestroyTime							{ get; set; }

		// elapsed time for destroy timer
		private float m_fElapsed							= 0.0f;

		/// <summary>
		/// Called when this object is clicked, performs default action of opening store, disabling the promo
		/// and destroying object if needed.
		/// </summary>
		public void OnClick()
		{
			// A supplied callback replaces the default behaviour entirely: the promo is not
			// disabled, the store is not opened and the object is kept.
			if ( OnClickCallback != null )
			{
				OnClickCallback();
			}
			else
			{
				// Disabled before the store opens, so the promo stays disabled even if opening the
				// store fails.
				MonoSingleton<PromoManager>.Instance.DisablePromo( PromoID );
				MonoSingleton<PromoManager>.Instance.OpenStoreForItem( PromoID );
				
				Destroy( gameObject );
			}
		}

		/// <summary>
		/// Update object.  Used for destroying object if required by the destroy time field.
		/// </summary>
		void Update()
		{
			// A DestroyTime of 0 or less disables the timer, which is the GetArt default.
			if ( DestroyTime > 0f )
			{
				m_fElapsed += Time.deltaTime;
				if ( m_fElapsed >= DestroyTime )
				{
					Destroy( gameObject );
				}
			}
		}

	}

}
