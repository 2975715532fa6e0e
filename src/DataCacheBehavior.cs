/*
 * Caches sibling components (gold visual, event manager, action behaviour) and the first child
 * hero visual when Start runs. It then builds a lookup from hashed string IDs to child transforms,
 * using a saved list of name/ID pairs. Both GetTransform overloads read the same dictionary, and
 * the string overload hashes first, so both use the same keys. The transforms-loaded event is sent
 * inside LoadTransformData, before Initialized turns true, and other behaviours poll Initialized
 * before using these references.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;

public class DataCacheBehavior : MonoBehaviour
{	
	/// <summary>
	/// Set only after LoadTransformData finishes, so an exception thrown while loading leaves it
	/// false.
	/// </summary>
	protected bool m_bInitialized = false;
	
	public bool Initialized
	{
		get {return m_bInitialized;}
	}
	
	///////////////////////////////////////////////////////////////////////////////
	
	protected GoldVisual m_goldVisual;
	protected EventManager m_eventManager;
	protected GameActionBehavior m_actionBehavior;
	protected HeroVisual m_heroVisual;
	
	//////////////////////////////////////////////////////////////////
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<DataCacheTransformData> m_transformDataList = new List<DataCacheTransformData>();

	//////////////////////////////////////////////////////////////////
	
	protected Dictionary<uint, UnityEngine.Transform> m_transformDictionary = new Dictionary<uint, UnityEngine.Transform>();
	
	///////////////////////////////////////////////////////////////////////////
	
	public GoldVisual GoldVisual
	{ get {return m_goldVisual;}}
	
	///////////////////////////////////////////////////////////////////////////

	public EventManager EventMgr
	{ get {return m_eventManager;}}
	
	///////////////////////////////////////////////////////////////////////////

	public GameActionBehavior GameActionBehavior
	{ 
		get { return m_actionBehavior;}
	}
	
	/// <summary>
	/// The setter lets other code replace the child visual found in Start.
	/// </summary>
	public HeroVisual HeroVisual { get { return m_heroVisual; } set { m_heroVisual = value; } }

	///////////////////////////////////////////////////////////////////////////

	public List<DataCacheTransformData> TransformDataList
	{ get {return m_transformDataList;}}
	
	///////////////////////////////////////////////////////////////////////////

	// Use this for initialization
	void Start ()
	{
		m_goldVisual = gameObject.GetComponent<GoldVisual>();
		m_eventManager = gameObject.GetComponent<EventManager>();
		m_heroVisual = gameObject.GetComponentInChildren<HeroVisual>();
		m_actionBehavior = gameObject.GetComponent<GameActionBehavior>();
		// Runs before the flag is set, so a listener for the transforms-loaded event still reads
		// Initialized as false.
		LoadTransformData();
		
		m_bInitialized = true;
	}
	
	///////////////////////////////////////////////////////////////////////////
	
	void OnDestroy()
	{
		m_transformDictionary.Clear ();
		m_actionBehavior = null;
		m_goldVisual = null;
		m_eventManager = null;
		m_heroVisual = null;
	}
	
	///////////////////////////////////////////////////////////////////////////
	
	/** Return requested transform associated with the specificed ID
		@param a_sTransformID Unique Identifier to identify the request transform
		@return Returns UnityEngine.Transform of specified ID, otherwise null if not present
	*/
	public UnityEngine.Transform GetTransform(string a_sTransformID)
	{
		// Null or empty IDs return null without hashing.
		if( string.IsNullOrEmpty( a_sTransformID ) )
		{
			return null;
		}
		// Uses the same DJBHash as LoadTransformData, so a string ID finds the entry stored for
		// it.
		return GetTransform(HashAlgorithms.DJBHash( a_sTransformID ));
	}
	
	///////////////////////////////////////////////////////////////////////////
	
	/** Return requested transform associated with the specificed ID
		@param a_sTransformID Unique Hash Identifier to identify the request transform
		@return Returns UnityEngine.Transform of specified ID, otherwise null if not present
	*/
	public UnityEngine.Transform GetTransform(uint a_nTransformID)
	{
		UnityEngine.Transform transform = null;
		// TryGetValue leaves transform null when the hash is absent.
		m_transformDictionary.TryGetValue(a_nTransformID, out transform);
		
		return transform;
	}
	
	///////////////////////////////////////////////////////////////////////////
	
	/** Load Transforms for later access
	*/
	protected void LoadTransformData()
	{
		// An empty list skips loading, but the loaded event still fires below.
		if( TransformDataList.Count > 0 )
		{
			foreach(DataCacheTransformData transformData in TransformDataList)
			{
				// Includes inactive children and this object itself, and is fetched again for
				// every entry. The first name match in the returned order wins.
				UnityEngine.Transform[] transforms = gameObject.GetComponentsInChildren<UnityEngine.Transform>(true);
				UnityEngine.Transform foundTransform = null;
				
				foreach(UnityEngine.Transform temp in transforms)
				{
					if(temp.name == transformData.m_sTransformName)
					{
						foundTransform = temp;
						break;
					}
				}
				
				// An unmatched name maps to this object's own transform, so a listed ID never
				// resolves to null.
				if(foundTransform == null)
				{
					foundTransform = gameObject.transform;
				}
				
				uint id = HashAlgorithms.DJBHash(transformData.m_sTransformID);
				// Add throws on a hash already present, for example two entries with one ID.
				// Loading then stops, and Start never sets Initialized.
				m_transformDictionary.Add(id, foundTransform);
			}
		}
		EventManager.NotifyEvent(this.gameObject, ClickerEvents.EVENT_ON_TRANSFORMS_LOADED);
	}
}
