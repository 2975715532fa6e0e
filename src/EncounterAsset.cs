using System;
using System.Collections.Generic;
using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Tied to each Star system. A Encounter is
/// a possible Mob and can generate it's own Encounter
/// Name.
/// This is a template. It should be immutable after init.
/// </summary>
public class EncounterAsset : TemplateObject
{
    // DEPRECIATED - Alls mobs now use the Shell/Health
    // system for weak spots (not just Boss).
    // Weak Spot type for Mob - determines probability of
    // lots of weak spots down without reaching boss.
    public enum WeakSpotType
    {
        Tough = 0,          // Boss Weak Spots only.
        Winded = 1,         // 2 bars + Boss.
        Suprised = 2,       // 1 bar  + Boss.
        Vulnerable = 3,     // 1 bar  + 1 tick + Boss.
        ShellShocked = 4,   // 2 ticks + Boss.
        Berserker = 5,      // 1 bar  + 2 ticks + Boss.
    }
	
    // Gradient names are bit enums so the can be combined
	[BitEnum]
	public enum GradientNames
	{
		Default		=	1 << 0, // Default planet colors
		Boss		=	1 << 1, // Always required for a boss
		Red			=	1 << 2,
		Green		=	1 << 3,
		Blue		=	1 << 4,
		Orange		=	1 << 5,
		Yellow		=	1 << 6,
		Pink		=	1 << 7,
		White		=	1 << 8,
		Purple		=	1 << 9,
		Brown		=	1 << 10,
		Timescar	=	1 << 11
	};
	
    /// <summary>
    /// Normal Mob that is randomly spawned in a region. Groups
    /// of these mobs are considered a Encounter.
    /// It can have a name override, and also aren't
    /// weighted like regular Mobs.
    /// </summary>
    [Serializable]
    public class Mob
    {
        /// <summary>
        /// The get-hit animations a mob picks from at random; MAX ends the range.
        /// </summary>
        public enum GetHitOption
        {
            HIT1 = 1,
            HIT2,
            HIT3,
            MAX
        }

        [TemplateIDField(typeof(GameObject), "Enemy Prefab", "Prefab to use for this Mob")]
        public int prefabID;

        /// <summary>
        /// The color gradients this Mob can use. A single gradient
        /// is chosen randomly from the available set for pulls.
        /// </summary>
        [BitEnum]
        public GradientNames gradients;        

        public LocalizationText m_nameOverride;

        /// <returns>Random Allowed Color Gradient name</returns>
        public GradientNames GetRandomGradient()
        {
            List<GradientNames> activeGradients = new List<GradientNames>();
            
            // Each flag is kept only if all its bits are set in gradients. With gradients =
            // Red|Blue, each has a 1 in 2 chance. A zero mask matches nothing, so Default is
            // returned.
            foreach(int gradName in Enum.GetValues(typeof(GradientNames)))
            {
                GradientNames theGrad = (GradientNames)gradName;
                if( (gradients & theGrad) == theGrad )
                {
                    activeGradients.Add(theGrad);
                }
            }
            
            GradientNames retVal = GradientNames.Default;
            if(activeGradients != null && activeGradients.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, activeGradients.Count);
                retVal = activeGradients[randomIndex];
            }
            return retVal;
        }

        public string GetNameOverride()
        {
            string encounterNameOverride = null;
            if (m_nameOverride != null && !string.IsNullOrEmpty(m_nameOverride.Key))
            {
                encounterNameOverride = m_nameOverride.Text;
            }
            return encounterNameOverride;
        }

        public bool IsValid()
        {
            if(prefabID == tid.NULL)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Basically a weighted Mob.
    /// </summary>
    [Serializable]
    public class MobWeighted
    {
        public Mob m_mob = new Mob();
        public int m_weight = 1;

        public bool IsValid()
        {
            if(m_mob == null)
                return false;
            
            if(m_weight < 0)
                return false;
            
            return m_mob.IsValid();
        }
    }
	
    /// <summary>
    /// Mobs used during the boss encounter.
    /// </summary>
	[Serializable]
	public class BossData
	{
	    [SerializeField]
	    protected Mob m_miniBoss = null;
	    [SerializeField]
	    protected Mob m_mainBoss = null;

		public Mob MiniBoss
		{
			get
			{
				return m_miniBoss;
			}
		}
	    public Mob MainBoss
		{
			get
			{
				return m_mainBoss;
			}
		}
	}

	public delegate void OnReadyHandler();
    public event OnReadyHandler OnReady
    {
        // A handler added after the encounter is already ready runs at once, so late subscribers
        // are still notified.
        add
        {
            m_onReady += value;
            if (EncounterReady)
                value();
        }
        remove
        {
            m_onReady -= value;
        }
    }

    private static readonly string SUBSYSTEM = "Encounter";
    public List<MobWeighted> m_randomMobs = new List<MobWeighted>();

    private bool m_encounterReady = false;
    private List<MobWeighted> m_pullRandomMobs = new List<MobWeighted>();
    private PreloadToken m_preloader = null;
    private List<MobWeighted> m_loadingMobs = new List<MobWeighted>();
    private List<MobWeighted> m_availableMobs = new List<MobWeighted>();
    private List<PreloadToken> m_loadedTokens = new List<PreloadToken>();
    private Mob m_lastMob = null;
    private OnReadyHandler m_onReady = null;
    private BossData m_bossData = null;
    
    /// <returns>false if not ready</returns>
    public bool EncounterReady
    {
        get
        {
            return m_encounterReady;
        }
    }
	public int RandomMobsCount
	{
		get { return m_pullRandomMobs == null ? 0 : m_pullRandomMobs.Count; }
	}

    /// <summary>
    /// Initializes the encounter. Gathers together all
    /// the required tid's for initial loading and then
    /// preloads the objects. m_ready is set to true
    /// </summary>
    public void Initialize(BossData bossData)
    {
        if (m_randomMobs == null || m_randomMobs.Count <= 0)
        {
            Logger.LogError(SUBSYSTEM, "No Mobs are assigned to the encounter " + this);
            return;
        }

        // This appends, so the pull list only starts from the template list when it is empty, as
        // Unload leaves it.
        m_pullRandomMobs.AddRange(m_randomMobs);
        m_encounterReady = false;

        if (!GameClient.Instance || GameClient.Instance.PoolManager == null)
        {
            Logger.LogError(SUBSYSTEM, "Game Client or Pool Manager have not been initialized!");
            return;
        }

		// Trim the size down if the device can't handle it
        // Remove entries with null mobs.
        for (int i = m_pullRandomMobs.Count - 1; i >= 0; i--)
        {
            MobWeighted mob = m_pullRandomMobs[i];
            if (mob == null || !mob.IsValid())
            {
                m_pullRandomMobs.RemoveAt(i);
            }
        }

		// Trimming happens after invalid entries are dropped, so the halving is based on usable
		// mobs only.
		TrimMobs();
		
		if(m_pullRandomMobs.Count == 0)
		{
			Logger.LogError(SUBSYSTEM, "After removing invalid entries and reducing size for memory the number of mobs available is 0");
		}

        //randomize the list of monsters
        var rnd = new System.Random();
        // Each slot is swapped with any index. The resulting order decides which mob is preloaded
        // first and the order of later preloads.
        for (int i = 0; i < m_pullRandomMobs.Count; i++)
        {
            int randomIndex = rnd.Next(m_pullRandomMobs.Count);
            MobWeighted tempWeightedMob = m_pullRandomMobs[i];
            m_pullRandomMobs[i] = m_pullRandomMobs[randomIndex];
            m_pullRandomMobs[randomIndex] = tempWeightedMob;
        }

        // Back up the boss data to initialize once the encounter is ready
	    m_bossData = bossData;

        // Set up the first token to preload
        m_loadingMobs.Clear();

        // At most one mob goes into the first token, and none when the list is empty. The rest are
        // loaded one at a time by PreloadNext.
        int preloadCount = Math.Min(1, m_pullRandomMobs.Count);
        List<uint> tids = new List<uint>();

        for (int i=0; i<preloadCount; ++i)
        {
            MobWeighted mob = m_pullRandomMobs[i];
            tids.Add((uint)mob.m_mob.prefabID);
            m_loadingMobs.Add(mob);
        }
		
        // Add the Boss prefabs id to te assets
	    if (m_bossData != null)
	    {
	        if (m_bossData.MainBoss != null && !tid.IsNull(m_bossData.MainBoss.prefabID))
	        {
	            tids.Add((uint)m_bossData.MainBoss.prefabID);
	        }
	        if (m_bossData.MiniBoss != null && !tid.IsNull(m_bossData.MiniBoss.prefabID))
	        {
	            tids.Add((uint)m_bossData.MiniBoss.prefabID);
	        }
	    }

        //Preload the time devourer if enabled
        if(GlobalStats.CurrentLevel + 10 >= GlobalStats.TimeDevourerSpawnLevel.Value)
        {
            int timeDevourerPrefab = GameClient.Instance.PlanetController.GetTimeDevourerEnemyPrefab();
            if(!tid.IsNull(timeDevourerPrefab))
                {tids.Add((uint)timeDevourerPrefab);}
        }
        
        // Preload all supplied Enemy prefabs
        if (tids.Count > 0)
        {
		    m_preloader = GameClient.Instance.PoolManager.Preload(this.name, tids, OnObjectPreloaded);
        }
        else
        {
            // If the preloading is contingent upon initialized outcome ensure that we notify using the event
            OnObjectPreloaded();
        }
    }


    /// <summary>
    /// Removes all pooled objects for this encounter and
    /// ensures references are properly cleaned
    /// </summary>
    public void Unload()
    {
        //Remove the preload that was currently loading
        if (m_preloader != null)
        {
            // The callback is detached before unloading, so a token still in flight cannot move
            // mobs into the cleared lists.
            m_preloader.OnLoaded -= OnObjectPreloaded;
            m_preloader.Unload();
            m_preloader = null;
        }

        //Unload all loaded preloads
        foreach (PreloadToken token in m_loadedTokens)
        {
            token.Unload();
        }

        //Clear out data
        m_loadedTokens.Clear();
        m_loadingMobs.Clear();
        m_availableMobs.Clear();
        m_pullRandomMobs.Clear();
        m_encounterReady = false;
        m_bossData = null;
        m_lastMob = null;
    }


    /// <summary>
    /// Callback to handle successful preload calls
    /// to the pool manager.
    /// </summary>
    protected void OnObjectPreloaded()
    {
        if (m_preloader != null)
        {
            m_preloader.OnLoaded -= OnObjectPreloaded;
        }
        // Mobs become pickable only after their token finishes. The first completion marks the
        // encounter ready, and later completions only add mobs.
        m_availableMobs.AddRange(m_loadingMobs);
        m_loadingMobs.Clear();
        if (m_preloader != null)
        {
            m_loadedTokens.Add(m_preloader);
        }
        m_preloader = null;

        if (!m_encounterReady)
        {
            m_encounterReady = true;
            if (m_onReady != null)
            {
                m_onReady();
            }
        }
    }

    /// <summary>
    /// We preload the mobs up front, in their cadence
    /// </summary>
    private void PreloadNext()
    {
        // Only one preload token is in flight at a time.
        if(m_preloader != null)
        {
            //Shouldn't be possible if everything is behaving
            //correctly.
            return;
        }

        //Check for available tokens to preload
        if(m_availableMobs.Count == m_pullRandomMobs.Count)
        {
            return;
        }

        //We setup the preloading. The first
        //mob is loaded up front, so the next
        //one to load sits at the loaded count.
        MobWeighted nextMob = m_pullRandomMobs[m_availableMobs.Count];
        List<uint> tids = new List<uint>() { 
            (uint)nextMob.m_mob.prefabID 
        };
        m_loadingMobs.Add(nextMob);
        m_preloader = GameClient.Instance.PoolManager.Preload(
            name + "_" + nextMob.m_mob.prefabID, tids, OnObjectPreloaded);
    }

    /// <summary>
    /// Gets a random mob. Ensures that the last mob
    /// is not returned (so pulls look random) and
    /// if available pre-pulls the encounter.
    /// </summary>
    /// <returns>Mob or null</returns>
    public Mob NextEnemy()
    {
        //This can happen if the system is trying to load mobs before the encounter is fully set up
        if(m_availableMobs == null || m_availableMobs.Count <= 0)
        {
            // Before the first preload finishes, the mob still loading is handed out so callers
            // get an enemy.
            if(m_loadingMobs.Count > 0)
            {
                if(!m_loadingMobs[0].m_mob.IsValid())
                {
                    Logger.LogError(SUBSYSTEM, String.Format("Invalid mob in m_loadingMobs - " + this));
                }
                return m_loadingMobs[0].m_mob;
            }
            Logger.LogError(SUBSYSTEM, "NextEnemy called with null/empty Encounter Mobs list - " + this);
            return null;
        }
            

        PreloadNext();

        //Bump back up the mob if we just used them all
        if (m_availableMobs.Count == 1)
        {
            m_lastMob = null;
        }

        // Get a random mob
        int total = 0;

        //sum the weights of the monsters that aren't the last one
        for (int i = 0; i < m_availableMobs.Count; ++i)
        {
            var currentMob = m_availableMobs[i];
            if (currentMob == null || currentMob.m_mob == m_lastMob)
            {
                continue;
            }
            else
            {
                if (currentMob.m_weight < 0)
                {
                    Logger.LogError(SUBSYSTEM, "NextEnemy() - Mob weight is negative - " + currentMob.m_weight);
                    // The sign is flipped on the shared entry itself, so the corrected weight
                    // persists for later pulls.
                    currentMob.m_weight *= -1;
                }
                total += currentMob.m_weight;
            }
        }

        MobWeighted selectedMob = m_availableMobs[0];
        // The roll runs from 1 to total inclusive. With weights 3 and 1, rolls 1 to 3 pick the
        // first mob and 4 picks the second. If total is 0, no entry matches and the first
        // available mob is kept.
        int selectedWeight = UnityEngine.Random.Range(1, total + 1);
        int rollingWeightage = 0;

        //find the mob given the weight
        for (int i = 0; i < m_availableMobs.Count; ++i)
        {
            MobWeighted currentMob = m_availableMobs[i];
            if (currentMob == null || currentMob.m_mob == m_lastMob)
            {
                continue;
            }

            rollingWeightage += currentMob.m_weight;
            if (selectedWeight <= rollingWeightage)
            {
                selectedMob = currentMob;
                break;
            }
        }

        if (selectedMob != null)
        {
            m_lastMob = selectedMob.m_mob;
        }
        else
        {
            m_lastMob = null;
        }

        return selectedMob.m_mob;
    }
    
    /// Removes a percentage of the mobs if the device is in the low memory list
    private void TrimMobs()
    {
        //instance of System.Random used to randomly remove mobs
        var rnd = new System.Random();
        
        if (SystemProfile.LowMemory)
        {
            // Roughly half minus one is removed. For example, 10 mobs lose 4 and keep 6, while 2
            // or 3 mobs lose none.
            int amountToRemove = Mathf.Max(0, m_pullRandomMobs.Count / 2 - 1);
            Logger.LogStatus(SUBSYSTEM, "low mem device detected reducing mob count by " + amountToRemove);
            for (int i = 0; i < amountToRemove; ++i)
            {
                // Mobs are removed at random, so which types survive differs from run to run.
                m_pullRandomMobs.RemoveAt(rnd.Next(m_pullRandomMobs.Count));
            }
        }
    }
}
