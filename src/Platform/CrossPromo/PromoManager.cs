using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;
using Platform.TimeUtility;
using Logger = Platform.Logging.Logger;

namespace Platform.CrossPromo
{
	/// <summary>
	/// Singleton that handles cross promotion.  Handles displaying promotional assets in scenes and allows clicking
	/// on the assets for users to be able to open the itune store to the corresponding game for the promotion.  When
	/// the user clicks the promotion is automatically disabled and will not be displayed again.  Also handles tracking
	/// the number of times a promotion has been displayed so that it will only display a specified number of times then
	/// take a break for a specified time before being displayed again.
	/// </summary>
	public class PromoManager : MonoSingleton<PromoManager>
	{
		/// <summary>
		/// PromoItem is a struct, so copies taken from m_promoItems share the two item references;
		/// writes through m_persistItem reach the persisted data, but reassigning a field on a copy
		/// would not change the list.
		/// </summary>
		private struct PromoItem
		{
			public PromoConfigurationItem m_configItem;
			public PromoPersistenceItem m_persistItem;
		};

		private const string PERSIST_PREFIX					= "PromoData";			// used to prefix cached json files
		private	const string SAVE_RUNNABLE_NAME				= "PromoManagerSave";	// name of coroutine used for saving asynchronously
		private	const string OPEN_STORE_RUNNABLE_NAME		= "PromoManagerOpenStore";// name of coroutine used for opening android store
		private const float ANALYTIC_URL_TIMEOUT			= 1f;					// amount of time to perform analytic URL before opening new URL

		protected override bool DestroyGameObjectOnQuit		{ get { return true; } }

		private PromoConfigurationData m_configData	= null;					// this will tell us about all different possible Promotions
		private PromoPersistenceData m_persistData	= null;					// this will keep track of Promotions as they become active
		
		/// <summary>
		/// Built once by BuildPromoItemList and only appended to, so calling Initialize twice would
		/// add every promo a second time.
		/// </summary>
		private List<PromoItem> m_promoItems = new List<PromoItem>();				// possible ads 
		
		/// <summary>
		/// Kept as a field and cleared on each GetActivePromo call so the per-call candidate list
		/// reuses one allocation.
		/// </summary>
		private List<PromoItem> m_possiblePromos = new List<PromoItem>();

		/// <summary>
		/// Non-null while a save is pending; StartSaveCR uses it to fold several changes into a
		/// single save.
		/// </summary>
		private Coroutine m_saveCR;												// handle to coroutine used for saving asynchronously
		
		/// <summary>
		/// Load PromoConfigurationData from asset factory
		/// </summary>
		/// <returns>The promotions.</returns>
		/// <param name="a_configDataTID">A configuration tid.</param>
		private bool LoadPromotions( int a_configDataTID )
		{
			// A null asset is handled by SetPromotions, which logs and returns false.
			PromoConfigurationData configData = AssetFactory.Instance().LoadAsset<PromoConfigurationData>( a_configDataTID );

			return SetPromotions( configData );
		}

		/// <summary>
		/// Sets the promotions.
		/// </summary>
		/// <returns><c>true</c>, if promotions was set, <c>false</c> otherwise.</returns>
		/// <param name="a_configData">A configuration data.</param>
		private bool SetPromotions( PromoConfigurationData a_configData )
		{
			if ( a_configData == null )
			{
				Logger.LogError( "PromoManager", "SetPromotions configData specified was null" );
				return false;
			}
			
			m_configData = a_configData;
			
			return true;
		}

		/// <summary>
		/// Loads the persist data.  First try to load from JsonCache, if not found create data
		/// </summary>
		/// <returns><c>true</c>, if persist data was loaded, <c>false</c> otherwise.</returns>
		/// <param name="a_contactId">A contact identifier.</param>
		private bool LoadPersistData( string a_contactId )
		{
			// initialize it from json file stored in device storage
			PromoPersistenceData persistData = JsonCache<PromoPersistenceData>.LoadFromStorage( PERSIST_PREFIX, a_contactId );
			if ( persistData == null )
			{
				Logger.LogStatus( "PromoManager", "LoadPersistData persist data failed to load" );
				return false;
			}

			m_persistData = persistData;

			return true;
		}
		
		/// <summary>
		/// Saves the persist data to cached file.
		/// </summary>
		/// <returns><c>true</c>, if persist data was saved, <c>false</c> otherwise.</returns>
		/// <param name="a_contactId">A contact identifier.</param>
		private bool SavePersistData( string a_contactId )
		{
			if ( m_persistData == null )
			{
				return false;
			}
		
			return JsonCache<PromoPersistenceData>.SaveToStorage( m_persistData, PERSIST_PREFIX, a_contactId );
		}
		
		/// <summary>
		/// Build our list of promotional items
		/// </summary>
		private void BuildPromoItemList()
		{
			bool foundNewPromo = false;
			
			// Assumes m_configData and m_persistData are both set; Initialize guarantees this
			// before calling here.
			int numConfigPromos = m_configData.m_promoItems.Count;
			for ( int i = 0; i < numConfigPromos; ++i )
			{
				// skip bad entries
				PromoConfigurationItem configPromoItem = m_configData.m_promoItems[i];
				if ( configPromoItem == null || string.IsNullOrEmpty( configPromoItem.m_promotionID ) )
				{
					continue;
				}

				PromoPersistenceItem persistPromoItem = null;

				// look through our persisted list to see if there is any persistent data for this item
				// if we do not have persistent item create it - since we have seen it
				int numPersistPromos = m_persistData.m_promoItems.Count;
				// Stops at the first persisted entry with a matching ID, so duplicate persisted
				// IDs after the first are ignored.
				for ( int j = 0; persistPromoItem == null && j < numPersistPromos; ++j )
				{
					PromoPersistenceItem candidatePersistPromoItem = m_persistData.m_promoItems[j];
					if ( candidatePersistPromoItem == null || string.IsNullOrEmpty( candidatePersistPromoItem.m_promotionID ) )
					{
						continue;
					}
					
					if ( candidatePersistPromoItem.m_promotionID.CompareTo( configPromoItem.m_promotionID ) == 0 )
					{
						persistPromoItem = candidatePersistPromoItem;
					}
				}

				// A config promo never seen before starts Active with no triggers and a last
				// trigger time of 0, so it passes the time-between-triggers check on its first
				// query.
				if ( persistPromoItem == null )
				{
					persistPromoItem = new PromoPersistenceItem();
					persistPromoItem.m_promotionID	 					= configPromoItem.m_promotionID;
					persistPromoItem.m_state		 					= PromotionState.Active;
					persistPromoItem.m_triggerCount 					= 0;
					persistPromoItem.m_lastTriggerTimeSecs				= 0.0;
				
					m_persistData.m_promoItems.Add( persistPromoItem );
					foundNewPromo = true;
				}

				PromoItem promoItem = new PromoItem();
				promoItem.m_configItem	= configPromoItem;
				promoItem.m_persistItem	= persistPromoItem;
				
				m_promoItems.Add( promoItem );
				
			}

			// since we found new promos we will need to save our persist data
			if ( foundNewPromo )
			{
				// Persisted entries whose IDs no longer appear in the config are kept in the file
				// but never reach m_promoItems.
				StartSaveCR();
			}
		}

		/// <summary>
		/// Starts the save coroutine if it isn't already started
		/// </summary>
		private void StartSaveCR()
		{
			// If a save is already queued it will pick up the latest changes, since it saves the
			// whole m_persistData when it runs.
			if ( m_saveCR == null )
			{
				m_saveCR = Runnable.Run( SaveCR(), SAVE_RUNNABLE_NAME );
			}
		}

		/// <summary>
		/// coroutine used to save asynchronously
		/// </summary>
		/// <returns>The CR.</returns>
		IEnumerator SaveCR()
		{
			// allow coroutine to wait a frame to collect as many saves as possible since this is not criticial to occur
			// immediately after the data is updated
			// a previous save may be pending so we don't ned to kick off another save immediately after this one finishes
			yield return null;
			// Saves under the current LoginIDs.CID at the time the coroutine runs, not the one
			// used when loading.
			SavePersistData( LoginIDs.CID );
			
			// Cleared only after the save so requests made during this frame are not lost; a
			// request after this line starts a fresh save.
			m_saveCR = null;
			
		}

		/// <summary>
		/// Initialze the promo manager
		/// </summary>
		/// <returns>The promotions.</returns>
		/// <param name="a_configTID">A configuration tid.</param>
		public bool Initialize( int a_configTID )
		{
			if ( !LoadPromotions( a_configTID ) )
			{
				Logger.LogError( "PromoManager", "Initialize unable to load promos from TID " + a_configTID );
				// An empty config keeps later calls from meeting a null m_configData, although
				// m_promoItems stays empty and no promo is ever offered.
				m_configData = new PromoConfigurationData();
				return false;
			}

			if ( !LoadPersistData( LoginIDs.CID ) )
			{
				Logger.LogStatus( "PromoManager", "no persistence data exists will create new data" );
				m_persistData = new PromoPersistenceData();
			}

			BuildPromoItemList();

			return true;
		}

		/// <summary>
		/// Gets the active promo id 
		/// - if there are multiple promos active, one will be chose at random
		/// - if no promo active, NULL will be returned
		/// </summary>
		/// <returns>The active promo.</returns>
		public string GetActivePromo()
		{
			m_possiblePromos.Clear();

			// Same epoch-seconds clock as m_lastTriggerTimeSecs, so the difference below is in
			// seconds.
			double currTimeSecs = TimeUtils.EpochSeconds();

			// gather up all our active promos based on the criteria of the configuration
			// (e.g. has it been at least x time since the last time we triggered this or have we already
			// swapped to the inactive state but is it time to go back ot active)
			int numPromos = m_promoItems.Count;
			for ( int i = 0; i < numPromos; ++i )
			{
				PromoItem promoItem = m_promoItems[i];

				if ( promoItem.m_configItem == null || promoItem.m_persistItem == null )
				{
					continue;
				}

				// its not active just skip this one
				if ( promoItem.m_configItem.m_state == PromotionState.Disabled ||
				    promoItem.m_persistItem.m_state == PromotionState.Disabled )
				{
					continue;
				}

				bool foundActivePromo = true;

				// For a never-triggered promo this is the full epoch time, which exceeds any
				// realistic configured interval.
				double secsSinceLastTrigger = currTimeSecs - promoItem.m_persistItem.m_lastTriggerTimeSecs;

				// if we have been displayed the number of times needed before swapping to inactive
				if ( promoItem.m_persistItem.m_triggerCount>=promoItem.m_configItem.m_triggerCount )
				{
					// we need to check if we have hit our time limit between swapping from inactive to active
					// for now simplt reset the trigger count if we are past the time trigger for inactive
					if ( secsSinceLastTrigger>=promoItem.m_configItem.m_inactiveTimeSeconds )
					{
						// The reset is made even if this promo is not picked below, and is saved
						// only when some save is started later.
						promoItem.m_persistItem.m_triggerCount = 0;
					}
					else
					{
						foundActivePromo = false;
					}
				}
				// we are still under our trigger count need to check against the time to the next trigger
				else
				{
					// Below the trigger limit, showings are spaced at least m_timeBetweenTriggers
					// seconds apart.
					if ( secsSinceLastTrigger < promoItem.m_configItem.m_timeBetweenTriggers )
					{
						foundActivePromo = false;
					}
				}

				if ( foundActivePromo )
				{
					m_possiblePromos.Add( promoItem );
				}
			}

			if ( m_possiblePromos.Count == 0 )
			{
				return null;
			}

			// if we have more than one active item select one at random to display
			PromoItem activePromoItem = m_possiblePromos[ Random.Range( 0, m_possiblePromos.Count ) ];

			// Counting the showing here means each call to GetActivePromo is treated as a display,
			// whether or not the caller shows the art.
			activePromoItem.m_persistItem.m_triggerCount++;
			activePromoItem.m_persistItem.m_lastTriggerTimeSecs = currTimeSecs;

			StartSaveCR();

			return activePromoItem.m_configItem.m_promotionID;
		}

		/// <summary>
		/// Gets the main art T-ID.
		/// </summary>
		/// <returns>The main art T-ID.</returns>
		/// <param name="a_promoId">A promo identifier.</param>
		private int GetMainArtTID( string a_promoId )
		{
			if ( string.IsNullOrEmpty( a_promoId ) )
			{
				return 0;
			}

			int mainArtTID = 0;

			int numPromoItems = m_promoItems.Count;
			// Stops at the first promo with a matching ID; the result stays 0 when nothing
			// matches.
			for ( int i = 0; tid.IsNull( mainArtTID ) && i<numPromoItems; ++i )
			{
				PromoItem promoItem = m_promoItems[ i ];
				// Assumes every entry has a non-null config item, which BuildPromoItemList ensures
				// by skipping null entries.
				if ( promoItem.m_configItem.m_promotionID.CompareTo( a_promoId ) == 0 )
				{
					mainArtTID = promoItem.m_configItem.m_mainArtTID;
				}
			}

			return mainArtTID;
		}

		/// <summary>
		/// Gets the sub art T-ID.
		/// </summary>
		/// <returns>The sub art T-ID.</returns>
		/// <param name="a_promoId">A promo identifier.</param>
		/// <param name="a_tag">A tag.</param>
		public int GetSubArtTID( string a_promoId, string a_tag )
		{
			if ( string.IsNullOrEmpty( a_promoId ) || string.IsNullOrEmpty( a_tag ) )
			{
				return 0;
			}

			int subArtTID = 0;

			int numPromoItems = m_promoItems.Count;
			for ( int i = 0; tid.IsNull( subArtTID ) && i<numPromoItems; ++i )
			{
				PromoItem promoItem = m_promoItems[ i ];
				if ( promoItem.m_configItem.m_promotionID.CompareTo( a_promoId ) == 0 )
				{
					int numSubArts = promoItem.m_configItem.m_subArts.Count;
					// Within the matching promo the first sub art with an equal tag wins.
					for ( int j = 0; tid.IsNull( subArtTID ) && j<numSubArts; ++j )
					{
						PromoSubArtItem subArt = promoItem.m_configItem.m_subArts[ j ];
						if ( subArt == null || string.IsNullOrEmpty( subArt.m_tag ) )
						{
							continue;
						}
						
						if ( subArt.m_tag.CompareTo( a_tag ) == 0 )
						{
							subArtTID = subArt.m_subArtTID;
						}

					}
				}
			}

			return subArtTID;
		}

		/// <summary>
		/// Gets the specified art asset.  If the art is not null, and the asset does not exist, then null will be returned
		/// even if the TID is valid.  Since all the art assets need to be associated with a PromoUIObject that handles the
		/// click.  If there is no click handling or the desired functionality is to destroy after a specified time, then
		/// null should be specified for the click handler and a value > 0 for the auto destroy time.
		/// </summary>
		/// <returns>The art.</returns>
		/// <param name="a_artTid">A artwork TID.</param>
		/// <param name="a_promoId">The promotional item ID.</param>
		/// <param name="a_parent">Parent of the promo asset.</param>
		/// <param name="a_onClickDelegate">Delegate called when promo asset is clicked by the user, must be specified to
		/// have promo asset be clickable.</param>
		/// <param name="a_autoDestroyAfter">If greater than zero, time in seconds to wait until promo asset is automatically destroyed.</param>
		private GameObject GetArt( int a_artTid, string a_promoId, Transform a_parent, PromoUIObject.OnClickDelegate a_onClickDelegate, float a_autoDestroyAfter )
		{
			if ( tid.IsNull( a_artTid ) )
			{
				return null;
			}

			GameObject promoAsset = AssetFactory.Instance().LoadAsset<GameObject>( a_artTid );
			if ( promoAsset == null )
			{
				Logger.LogError( "PromoManager", string.Format( "TID = {0} for promo {1} not found", a_artTid, a_promoId ) );
				return null;
			}
			
			// Instantiate with no parent; parenting is applied afterwards so the local scale and
			// position can be reset.
			GameObject promoArt = Instantiate( promoAsset );
			if ( promoArt == null )
			{
				Logger.LogError( "PromoManager", string.Format( "unable to instance TID = {0} for promo {1}", a_artTid, a_promoId ) );
				return null;
			}
			
			if ( a_parent != null )
			{
				promoArt.transform.SetParent( a_parent );
				
				// Resets are applied after SetParent because keeping world position would leave
				// the art offset and scaled relative to its new parent.
				promoArt.transform.localScale		= Vector3.one;
				promoArt.transform.localPosition	= Vector3.zero;
			}
			
			PromoUIObject promoUIObj = promoArt.GetComponent<PromoUIObject>();
			// The instanced object is not destroyed on this path, so it stays in the scene while
			// the caller receives null.
			if ( promoUIObj == null )
			{
				Logger.LogError( "PromoManager", string.Format( "TID = {0} for promo {1} does not have a PromoUIObject script attached", a_artTid, a_promoId ) );
				return null;
			}
			
			promoUIObj.PromoID					= a_promoId;
			promoUIObj.OnClickCallback			= a_onClickDelegate;
			promoUIObj.DestroyTime				= a_autoDestroyAfter;
			
			return promoArt;
		}

		/// <summary>
		/// Gets the main art for a promotion.
		/// </summary>
		/// <returns>The instanced promotion asset, or null if it could not be created.</returns>
		/// <param name="a_promoId">Promotional Item identifier.</param>
		/// <param name="a_parent">If not null, parent for the promotional item.</param>
		/// <param name="a_onClickDelegate">An optional delegate that is called if the asset is clicked.</param>
		/// <param name="a_autoDestroyAfter">An optional value that causes the promotion item to be destroyed automatically after the specified time in seconds.</param>
		public GameObject GetMainArt( string a_promoId, Transform a_parent, PromoUIObject.OnClickDelegate a_onClickDelegate = null, float a_autoDestroyAfter = 0f )
		{
			int mainArtTID = GetMainArtTID( a_promoId ); 
			return GetArt( mainArtTID, a_promoId, a_parent, a_onClickDelegate, a_autoDestroyAfter); 
		}

		/// <summary>
		/// Gets the specified sub art for a promotion.
		/// </summary>
		/// <returns>The instanced promotion sub asset, or null if it could not be created.</returns>
		/// <param name="a_promoId">Promotional Item identifier.</param>
		/// <param name="a_tag">A tag.</param>
		/// <param name="a_parent">If not null, parent for the promotional sub item.</param>
		/// <param name="a_onClickDelegate">An optional delegate that is called if the asset is clicked.</param>
		/// <param name="a_autoDestroyAfter">An optional value that causes the promotion sub item to be destroyed automatically after the specified time in seconds.</param>
		public GameObject GetSubArt( string a_promoId, string a_tag, Transform a_parent, PromoUIObject.OnClickDelegate a_onClickDelegate = null, float a_autoDestroyAfter = 0f )
		{
			int subArtTID = GetSubArtTID( a_promoId, a_tag ); 
			return GetArt( subArtTID, a_promoId, a_parent, a_onClickDelegate, a_autoDestroyAfter ); 
		}

		/// <summary>
		/// Gets the ids for all the promos.
		/// </summary>
		/// <param name="a_promoIdList">The list of promo ids that will fill up.</param>
		/// <param name="a_includeDisabled">If set to <c>true</c> include disabled promos.</param>
		public void GetAllPromoIds( ref List<string> a_promoIdList, bool a_includeDisabled = true )
		{
			if ( a_promoIdList == null )
			{
				// ref lets a null list be replaced with a new one the caller receives.
				a_promoIdList = new List<string>();
			}

			a_promoIdList.Clear();

			int numPromoItems = m_promoItems.Count;
			for ( int i = 0; i<numPromoItems; ++i )
			{
				PromoItem promoItem = m_promoItems[ i ];
				
				// skip things with no sub art - no art was designed for them, so they are not
				// actually shown as a cross promo
				if ( promoItem.m_configItem == null || promoItem.m_configItem.m_subArts.Count==0 )
				{
					continue;
				}
				
				// A promo with no persistence item counts as not disabled.
				if ( a_includeDisabled || promoItem.m_persistItem==null || promoItem.m_persistItem.m_state!=PromotionState.Disabled )
				{
					a_promoIdList.Add( promoItem.m_configItem.m_promotionID ); 
				}
			}
		}

		/// <summary>
		/// Disable the specified promo
		/// </summary>
		/// <param name="a_promoId">A promotional item identifier.</param>
		public void DisablePromo( string a_promoId )
		{
			if ( string.IsNullOrEmpty( a_promoId ) )
			{
				return;
			}

			bool foundPromo = false;

			int numPromoItems = m_promoItems.Count;
			// The loop does not stop at the first match, so every entry with this ID is disabled.
			for ( int i = 0; i<numPromoItems; ++i )
			{
				PromoItem promoItem = m_promoItems[ i ];
				if ( promoItem.m_configItem.m_promotionID.CompareTo( a_promoId ) == 0 )
				{
					// Only the persisted state changes; the config state is left as it is.
					promoItem.m_persistItem.m_state = PromotionState.Disabled;
					foundPromo = true;
				}
			}

			if ( foundPromo )
			{
				StartSaveCR();
			}
		}
				
		/// <summary>
		/// Opens the store for the specified item
		/// </summary>
		/// <param name="a_promoId">Promo identifier.</param>
		public void OpenStoreForItem( string a_promoId )
		{
			if ( string.IsNullOrEmpty( a_promoId ) )
			{
				return;
			}

			// Every call starts a new coroutine under the same name, so repeated clicks can each
			// run their own request and store open.
			Runnable.Run( OpenStoreForItemCR( a_promoId ), OPEN_STORE_RUNNABLE_NAME );
		}

		/// <summary>
		/// Gets the string corresponding to the recommended analytic URL for the current platform
		/// may be null, if an analytic URL isn't need or the current platform isn't specified in
		/// the configuration data.
		/// </summary>
		/// <returns>The analytic UR.</returns>
		/// <param name="a_promoItem">A promo item.</param>
		private string GetAnalyticURLForPlatform( PromoItem a_promoItem )
		{
			if ( a_promoItem.m_configItem.m_analyticInfo == null ||
			     a_promoItem.m_configItem.m_analyticInfo.Count==0 )
			{
				return null;
			}

			string analyticURL = null;

			
			string platformName = OS.GetOperatingSystem();
			
			int numAnalyticItems = a_promoItem.m_configItem.m_analyticInfo.Count;
			for ( int j = 0; analyticURL == null && j < numAnalyticItems; ++j )
			{
				PromoAnalyticItem analyticItem = a_promoItem.m_configItem.m_analyticInfo[ j ];
				if ( analyticItem == null || string.IsNullOrEmpty( analyticItem.m_platform ) )
				{
					continue;
				}
				
				if ( analyticItem.m_platform.CompareTo( platformName ) == 0 )
				{
					analyticURL = analyticItem.m_analyticURL;
				}
			}
			
			return analyticURL;
	
		}

		/// <summary>
		/// Asynchronously perform the open store call - required since we are required to perform analytic URL call
		/// by cross promo partners.
		/// </summary>
		/// <returns>The store for item.</returns>
		/// <param name="a_promoId">A promo identifier.</param>
		IEnumerator OpenStoreForItemCR( string a_promoId )
		{
			// Only the first promo with a matching ID is used.
			int itemIdx = -1;
			int promoItemCount = m_promoItems.Count;
			int currPromo = 0;
			while ( currPromo < promoItemCount && itemIdx == -1 )
			{
				PromoItem promoItem = m_promoItems[ currPromo ];
				if ( promoItem.m_configItem.m_promotionID.CompareTo( a_promoId ) == 0 )
				{
					itemIdx = currPromo;
				}
				
				currPromo++;
			}
			
			if ( itemIdx == -1 )
			{
				yield break;
			}
			
			PromoItem finalPromoItem = m_promoItems[ itemIdx ];
			
			// perform analytic URL first since they need it to be reported in a particular order
			string analyticURL = GetAnalyticURLForPlatform( finalPromoItem );
			if ( !string.IsNullOrEmpty( analyticURL ) )
			{
				Logger.LogStatus ( "PromoManager", "opening analytic URL to: " + analyticURL );

				OBMELIO.Request wwwReq = OBMELIO.RequestContents( analyticURL );

				// perform request until done or time out has occurred
				float waitTime = 0f;

				// Timed with Time.deltaTime, so the 1 second limit is in scaled game time and
				// waits longer while the game runs slowly.
				while ( !wwwReq.isDone && waitTime< ANALYTIC_URL_TIMEOUT )
				{
					yield return null;
					waitTime += Time.deltaTime;
				}

				Logger.LogStatus( "PromoManager", string.Format( "analytic URL opened complete = {0} timeRequired = {1}", wwwReq.isDone, waitTime ) );
			}
			
			// The store opens whether or not the analytic request completed.
			NativeStore.Open( finalPromoItem.m_configItem.m_bundleID, finalPromoItem.m_configItem.m_itunesID );
		}
	}
}
