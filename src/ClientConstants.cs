/*
 * Holds the game's client-side tuning values, texts and asset references on one MonoBehaviour, so
 * they are set up in the Unity inspector and game code reads them from this component. Most asset
 * entries are stored as integer template IDs and loaded lazily: the first property read calls
 * AssetCacher.Instance.CacheAsset and keeps the result in a private field for later reads. Several
 * effect getters check SystemProfile.LowMemory first and return null, so callers must cope with a
 * missing object. Many values sit in protected or private serialized fields behind get-only
 * properties, and lists come back through read-only wrappers. Two methods do lookups: a quest
 * duration by completed count with a default, and boost upgrade data by item type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Platform;
using Core;
using Core.Common;
using static Platform.Chat.Client;

/// <summary>
/// Contains standard constants that need to be accessed by the client.
/// </summary>
public class ClientConstants : MonoBehaviour
{
	// Debugging configurations
	public Platform.Logging.LogLevel m_debugLogLevel = Platform.Logging.LogLevel.Status;
	/// <summary>
	/// Public fields like this filter and the log level above are serialized by Unity and can also
	/// be reassigned by any script at run time, unlike the protected and private fields further
	/// down, which other code can only read through properties.
	/// </summary>
	public string m_debugFilter = string.Empty;

	// Constant values that shouldn't be changed outside of the code, hence the use of constants instead of a settings asset or similar data holder
	public const string TOKEN_HERO = "Hero";

	/// <summary>
	/// Because these tokens are const, their values are copied into each place that uses them when
	/// that code is compiled, so changing one means rebuilding any assembly that refers to it.
	/// </summary>
	public const string TOKEN_STAGE = "Stage";

	public const string TOKEN_LEVEL = "Level";

	public const string TOKEN_AMOUNT = "Amount";

	public const string TOKEN_CURRENT_LEVEL = "CURRENTLEVEL";

	/// <summary>
	/// Declared as long, so arithmetic that mixes it with int operands is carried out in long.
	/// </summary>
	public const long TALENT_DPS_MULTIPLIER_LEVEL_INC = 25;

	[LeaderboardID]
	public const string NEWGAMECOUNT_LEADERBOARD_ID = "NewGameCount";

	// Desktop Screen Dimensions
	public int DesktopWidth = 768;
	/// <summary>
	/// The default height is larger than the width, which gives a portrait frame of 768 by 1366.
	/// </summary>
	public int DesktopHeight = 1366;

	/// <summary>
	/// Returns the serialized list itself rather than a copy or wrapper, so a caller that adds or
	/// removes IDs changes this component's list.
	/// </summary>
	public List<int> MasterItemLists { get {return m_masterItemTIDs;}}

	// Master global progression Template, which holds almost all global planet templates
	[TemplateIDField(typeof(PlanetController), "Global Progression", "Global world progressions")]
	[SerializeField]
	public int m_globalProgression;

	/// <summary>
	/// Like m_globalProgression, this template ID has no resolving property in this class, so
	/// callers get the raw integer and load the template themselves.
	/// </summary>
	[SerializeField, TemplateIDField(typeof(FeastHallProgression), "FeastHall Progression", "Feasthall progression")]
	public int m_feastHallProgression;

	// Template IDs for lists of master items - required for limited time rare item loot tables
	[TemplateIDField(typeof(GlobalItemListAsset), "Master Item List Tables", "Master Item List Tables")]
	[SerializeField]
	private List<int> m_masterItemTIDs;

	/// <summary>
	/// The attribute ties the integer to a TutorialDataObject template; only the integer is
	/// serialized, and the object itself is obtained through the TutorialDataObject property below.
	/// </summary>
	[TemplateIDField(typeof(TutorialDataObject), "Tutorial Data Object", "Holds reference to all tutorials")]
	[SerializeField]
	public int m_TutorialDataObject;
	/// <summary>
	/// Starts null and is filled on the first read of TutorialDataObject. Nothing in this class
	/// clears it, so changing m_TutorialDataObject after that first read does not change what the
	/// property returns.
	/// </summary>
	TutorialDataObject m_tutorialDataObjectInstance;
	/// <summary>
	/// Lazy getter: on first access it asks AssetCacher.Instance to cache the asset for the stored
	/// ID and keeps the result. Because the null check runs on every read, a null result is not
	/// remembered and the next read calls CacheAsset again.
	/// </summary>
	public TutorialDataObject TutorialDataObject
	{
		get
		{
			if(m_tutorialDataObjectInstance == null)
			{
				m_tutorialDataObjectInstance = AssetCacher.Instance.CacheAsset<TutorialDataObject>(m_TutorialDataObject);
			}
			return m_tutorialDataObjectInstance;
		}
	}

	//Data from the homeworld map asset
	[SerializeField, TemplateIDField(typeof(HomeworldMapData), "Homeworld Map Data", "Holds reference to all planet/map data")]
	public int m_homeworldMapData;
	HomeworldMapData m_homeworldMapDataInstance;
	/// <summary>
	/// Same lazy pattern as TutorialDataObject: one CacheAsset call for m_homeworldMapData, then
	/// the cached instance is reused.
	/// </summary>
	public HomeworldMapData HomeworldMapData
	{
		get
		{
			if(m_homeworldMapDataInstance == null)
			{
				m_homeworldMapDataInstance = AssetCacher.Instance.CacheAsset<HomeworldMapData>(m_homeworldMapData);
			}
			return m_homeworldMapDataInstance;
		}
	}

	/// <summary>
	/// Notifications are stored as serialized objects directly, not as template IDs, so they need
	/// no cache step.
	/// </summary>
	public EverClickerNotification m_ShortInactivityNotification;
	/// <summary>
	/// This limit and the two inactivity times below are plain integers with no unit applied in
	/// this class; by default the short inactivity time is less than the long one.
	/// </summary>
	public int m_iNotificationLimit = 7200;

	public EverClickerNotification m_LongInactivityNotification;
	public int m_iShortInactivityTime = 172800;
	public int m_iLongInactivityTime = 432000;

	public EverClickerNotification m_PassiveGoldMaxValueNotification;

	// Swap Visual
	[TemplateIDField(typeof(GameObject), "heroSwapVisual", "Hero Swap Visual")]
	[SerializeField]
	public int m_heroSwapVisual;
	/// <summary>
	/// Cache for HeroSwapVisual; holds the loaded prefab once it has been fetched.
	/// </summary>
	GameObject m_heroSwapVisualInstance;
	/// <summary>
	/// When SystemProfile.LowMemory is true, this getter returns null before it looks at the cache,
	/// even if the prefab was loaded earlier. The cached reference is kept and is returned again
	/// once the flag reads false.
	/// </summary>
	public GameObject HeroSwapVisual
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_heroSwapVisualInstance == null)
			{
				m_heroSwapVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_heroSwapVisual);
			}
			return m_heroSwapVisualInstance;
		}
	}
	/// <summary>
	/// Lifetime paired with the hero swap visual; nothing in this class applies it, it is only
	/// stored for the code that uses the visual.
	/// </summary>
	public float m_fHSVisualLifetime = 1.0f;

	// Ability Swap Visual
	[SerializeField, TemplateIDField(typeof(GameObject), "heroAbilitySwapVisual", "Hero ability swap Visual")]
	public int m_heroAbilitySwapVisual;
	GameObject m_heroAbilitySwapVisualInstance;
	/// <summary>
	/// Unlike HeroSwapVisual, this getter has no low-memory check, so it loads the prefab whatever
	/// SystemProfile.LowMemory says.
	/// </summary>
	public GameObject HeroAbilitySwapVisual
	{
		get
		{
			if(m_heroAbilitySwapVisualInstance == null)
			{
				m_heroAbilitySwapVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_heroAbilitySwapVisual);
			}
			return m_heroAbilitySwapVisualInstance;
		}
	}
	public float m_fHASVisualLifetime = 1.0f;

	// Mad Scientist Ability Swap Visual
	[TemplateIDField(typeof(GameObject), "MadScientistAbilitySwapVisual", "Mad Scientist ability swap Visual")]
	[SerializeField]
	public int m_MadScientistAbilitySwapVisual;
	GameObject m_MadScientistAbilitySwapVisualInstance;
	/// <summary>
	/// No low-memory check here either; the prefab is loaded on first read on every device.
	/// </summary>
	public GameObject MadScientistAbilitySwapVisual
	{
		get
		{
			if(m_MadScientistAbilitySwapVisualInstance == null)
			{
				m_MadScientistAbilitySwapVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_MadScientistAbilitySwapVisual);
			}
			return m_MadScientistAbilitySwapVisualInstance;
		}
	}
	public float m_fMSASVisualLifetime = 1.0f;

	// Pet Swap Visual
	[TemplateIDField(typeof(GameObject), "petSwapVisual", "Pet Swap Visual")]
	[SerializeField]
	public int m_petSwapVisual;
	GameObject m_petSwapVisualInstance;
	/// <summary>
	/// Loads on first read without a low-memory check, like the ability swap visuals.
	/// </summary>
	public GameObject PetSwapVisual
	{
		get
		{
			if(m_petSwapVisualInstance == null)
			{
				m_petSwapVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_petSwapVisual);
			}
			return m_petSwapVisualInstance;
		}
	}
	public float m_fPSVisualLifetime = 1.0f;

	/// Enemy Vanish FX
	[TemplateIDField(typeof(GameObject), "enemyVanishFX", "Enemy vanish FX")]
	[SerializeField]
	public int m_enemyVanishFX;
	GameObject m_enemyVanishFXInstance;
	/// <summary>
	/// Returns null on low-memory devices before it touches the cache, so callers spawning the
	/// vanish effect must handle a null prefab.
	/// </summary>
	public GameObject EnemyVanishFX
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_enemyVanishFXInstance == null)
			{
				m_enemyVanishFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_enemyVanishFX);
			}
			return m_enemyVanishFXInstance;
		}
	}
	public float m_fEnemyVanishLifetime = 1.0f;

	/// Vampire Enemy Freeze FX
	[TemplateIDField(typeof(GameObject), "vampireEnemyFreezeFX", "Vampire enemy freeze FX")]
	[SerializeField]
	public int m_vampireEnemyFreezeFX;
	GameObject m_vampireEnemyFreezeFXInstance;
	/// <summary>
	/// Same low-memory short-circuit as EnemyVanishFX; on such devices no freeze effect prefab is
	/// ever loaded through this property.
	/// </summary>
	public GameObject VampireEnemyFreezeFX
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_vampireEnemyFreezeFXInstance == null)
			{
				m_vampireEnemyFreezeFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_vampireEnemyFreezeFX);
			}
			return m_vampireEnemyFreezeFXInstance;
		}
	}
	public float m_enemyFreezeWaitTime = 0.5f;

	// Timer Icon Blink Frequencies
	public float m_highTimerBlinkFrequency = 0.25f;
	public float m_lowTimerBlinkFrequency = 0.5f;

	/// Normal Enemy Death FX
	[TemplateIDField(typeof(GameObject), "normalEnemyDeathFX", "Default enemy death FX")]
	[SerializeField]
	public int m_normalEnemyDeathFX;
	GameObject m_normalEnemyDeathFXInstance;
	/// <summary>
	/// The three death effects (normal, golden, boss) all skip loading under low memory, so code
	/// that spawns death FX must cope with a null prefab on such devices.
	/// </summary>
	public GameObject NormalEnemyDeathFX
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_normalEnemyDeathFXInstance == null)
			{
				m_normalEnemyDeathFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_normalEnemyDeathFX);
			}
			return m_normalEnemyDeathFXInstance;
		}
	}
	public float m_normalEnemyDeathLifetime = 1.0f;

	/// Golden Enemy Death FX
	[SerializeField, TemplateIDField(typeof(GameObject), "goldenEnemyDeathFX", "Golden enemy death FX")]
	public int m_goldenEnemyDeathFX;
	GameObject m_goldenEnemyDeathFXInstance;
	public GameObject GoldenEnemyDeathFX
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_goldenEnemyDeathFXInstance == null)
			{
				m_goldenEnemyDeathFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_goldenEnemyDeathFX);
			}
			return m_goldenEnemyDeathFXInstance;
		}
	}
	public float m_goldenEnemyDeathLifetime = 1.0f;

	/// Boss Enemy Death FX
	[SerializeField, TemplateIDField(typeof(GameObject), "bossEnemyDeathFX", "Boss enemy death FX")]
	public int m_bossEnemyDeathFX;
	GameObject m_bossEnemyDeathFXInstance;
	public GameObject BossEnemyDeathFX
	{
		get
		{
			if(SystemProfile.LowMemory) return null;

			if(m_bossEnemyDeathFXInstance == null)
			{
				m_bossEnemyDeathFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_bossEnemyDeathFX);
			}
			return m_bossEnemyDeathFXInstance;
		}
	}
	public float m_bossEnemyDeathLifetime = 1.0f;

	// Times and rates for animations and such...
	public float m_bossDeathMusicDelayTime = 3.0f;

	// Attack Visual
	[TemplateIDField(typeof(GameObject), "attackVisual", "Attack Visual")]
	[SerializeField]
	public int m_attackVisual;
	GameObject m_attackVisualInstance;
	/// <summary>
	/// Every GameObject getter from here to the end of the class loads without a low-memory check;
	/// the only low-memory gates are on the hero swap, vanish, freeze and death effects above.
	/// </summary>
	public GameObject AttackVisual
	{
		get
		{
			if(m_attackVisualInstance == null)
			{
				m_attackVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_attackVisual);
			}
			return m_attackVisualInstance;
		}
	}

	// Critical Attack Visual
	[SerializeField, TemplateIDField(typeof(GameObject), "critialVisual", "Critical attack visual")]
	public int m_critialVisual;
	GameObject m_critialVisualInstance;
	public GameObject CritialVisual
	{
		get
		{
			if(m_critialVisualInstance == null)
			{
				m_critialVisualInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_critialVisual);
			}
			return m_critialVisualInstance;
		}
	}

	// Numeric Display
	[TemplateIDField(typeof(GameObject), "numericDisplay", "Numeric display visual")]
	[SerializeField]
	public int m_numericDisplay;
	/// <summary>
	/// GameObject overrides ==, so if the cached object has been destroyed it compares equal to
	/// null and the getter fetches it again instead of returning the destroyed reference; the same
	/// holds for every GameObject cache field here.
	/// </summary>
	GameObject m_numericDisplayInstance;
	public GameObject NumericDisplay
	{
		get
		{
			if(m_numericDisplayInstance == null)
			{
				m_numericDisplayInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_numericDisplay);
			}
			return m_numericDisplayInstance;
		}
	}

	// DPS Display
	[TemplateIDField(typeof(GameObject), "dpsDisplay", "DPS display visual")]
	[SerializeField]
	public int m_dpsDisplay;
	GameObject m_dpsDisplayInstance;
	public GameObject DpsDisplay
	{
		get
		{
			if(m_dpsDisplayInstance == null)
			{
				m_dpsDisplayInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_dpsDisplay);
			}
			return m_dpsDisplayInstance;
		}
	}

	// Damage Display
	[TemplateIDField(typeof(GameObject), "damageDisplayCrit", "Damage display critical visual")]
	[SerializeField]
	public int m_damageDisplayCrit;
	GameObject m_damageDisplayCritInstance;
	/// <summary>
	/// Crit damage display prefab, cached after the first CacheAsset call for m_damageDisplayCrit.
	/// </summary>
	public GameObject DamageDisplayCrit
	{
		get
		{
			if(m_damageDisplayCritInstance == null)
			{
				m_damageDisplayCritInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_damageDisplayCrit);
			}
			return m_damageDisplayCritInstance;
		}
	}

	[TemplateIDField(typeof(GameObject), "damageDisplayPet", "Pet damage display visual")]
	[SerializeField]
	public int m_damageDisplayPet;
	GameObject m_damageDisplayPetInstance;
	/// <summary>
	/// Pet damage display prefab; same lazy load as the other display getters.
	/// </summary>
	public GameObject DamageDisplayPet
	{
		get
		{
			if(m_damageDisplayPetInstance == null)
			{
				m_damageDisplayPetInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_damageDisplayPet);
			}
			return m_damageDisplayPetInstance;
		}
	}

	// Gem Prefab
	[TemplateIDField(typeof(GameObject), "GemPrefab")]
	[SerializeField]
	public int m_GemPrefab;
	GameObject m_GemPrefabInstance;
	/// <summary>
	/// This attribute form passes only a name with no description; the getter works the same way as
	/// the others.
	/// </summary>
	public GameObject GemPrefab
	{
		get
		{
			if(m_GemPrefabInstance == null)
			{
				m_GemPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_GemPrefab);
			}
			return m_GemPrefabInstance;
		}
	}

	// Gold Prefab
	[SerializeField, TemplateIDField(typeof(GameObject), "GoldPrefab")]
	public int m_GoldPrefab;
	GameObject m_GoldPrefabInstance;
	public GameObject GoldPrefab
	{
		get
		{
			if(m_GoldPrefabInstance == null)
			{
				m_GoldPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_GoldPrefab);
			}
			return m_GoldPrefabInstance;
		}
	}

	// Essence Prefab
	[TemplateIDField(typeof(GameObject), "EssencePrefab")]
	[SerializeField]
	public int m_EssencePrefab;
	GameObject m_EssencePrefabInstance;
	public GameObject EssencePrefab
	{
		get
		{
			if(m_EssencePrefabInstance == null)
			{
				m_EssencePrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_EssencePrefab);
			}
			return m_EssencePrefabInstance;
		}
	}

	// Boss Loot
	[SerializeField, TemplateIDField(typeof(GameObject), "BossLootPrefab")]
	public int m_BossLootPrefab;
	GameObject m_BossLootPrefabInstance;
	public GameObject BossLootPrefab
	{
		get
		{
			if(m_BossLootPrefabInstance == null)
			{
				m_BossLootPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_BossLootPrefab);
			}
			return m_BossLootPrefabInstance;
		}
	}

	// Normal Loot
	[SerializeField, TemplateIDField(typeof(GameObject), "NormalLootPrefab")]
	public int m_NormalLootPrefab;
	GameObject m_NormalLootPrefabInstance;
	public GameObject NormalLootPrefab
	{
		get
		{
			if(m_NormalLootPrefabInstance == null)
			{
				m_NormalLootPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_NormalLootPrefab);
			}
			return m_NormalLootPrefabInstance;
		}
	}

	// Time Gate Loot
	[TemplateIDField(typeof(GameObject), "TimeGateLootPrefab")]
	[SerializeField]
	public int m_TimeGateLootPrefab;
	GameObject m_TimeGateLootPrefabInstance;
	/// <summary>
	/// Loot prefab for the time gate case, resolved from m_TimeGateLootPrefab on first read.
	/// </summary>
	public GameObject TimeGateLootPrefab
	{
		get
		{
			if(m_TimeGateLootPrefabInstance == null)
			{
				m_TimeGateLootPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_TimeGateLootPrefab);
			}
			return m_TimeGateLootPrefabInstance;
		}
	}

	// FX for Level UP
	[TemplateIDField(typeof(GameObject), "levelUpIconFXPrefab")]
	[SerializeField]
	public int m_levelUpIconFXPrefab;
	/// <summary>
	/// The cache field drops the Prefab suffix used by the other caches; the property
	/// LevelUpIconFXPrefab reads and fills it.
	/// </summary>
	GameObject m_levelUpIconFX;
	public GameObject LevelUpIconFXPrefab
	{
		get
		{
			if(m_levelUpIconFX == null)
			{
				m_levelUpIconFX = AssetCacher.Instance.CacheAsset<GameObject>(m_levelUpIconFXPrefab);
			}
			return m_levelUpIconFX;
		}
	}
	/// <summary>
	/// Has no initializer, so it is 0 unless set in the inspector; the same holds for the talent,
	/// cauldron and spirit icon lifetimes below.
	/// </summary>
	public float m_levelUpFXLifetime;

	[SerializeField, TemplateIDField(typeof(GameObject), "levelUpHeroFXPrefab")]
	public int m_levelUpHeroFXPrefab;
	GameObject m_levelUpHeroFXPrefabInstance;
	public GameObject LevelUpHeroFXPrefab
	{
		get
		{
			if(m_levelUpHeroFXPrefabInstance == null)
			{
				m_levelUpHeroFXPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_levelUpHeroFXPrefab);
			}
			return m_levelUpHeroFXPrefabInstance;
		}
	}

	// FX for Talent Purchase
	[SerializeField, TemplateIDField(typeof(GameObject), "talentBuyIconFXPrefab")]
	public int m_talentBuyIconFXPrefab;
	GameObject m_talentBuyIconFXPrefabInstance;
	public GameObject TalentBuyIconFXPrefab
	{
		get
		{
			if(m_talentBuyIconFXPrefabInstance == null)
			{
				m_talentBuyIconFXPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_talentBuyIconFXPrefab);
			}
			return m_talentBuyIconFXPrefabInstance;
		}
	}
	public float m_talentBuyFXLifetime;

	[TemplateIDField(typeof(GameObject), "talentBuyHeroFXPrefab")]
	[SerializeField]
	public int m_talentBuyHeroFXPrefab;
	GameObject m_talentBuyHeroFXPrefabInstance;
	public GameObject TalentBuyHeroFXPrefab
	{
		get
		{
			if(m_talentBuyHeroFXPrefabInstance == null)
			{
				m_talentBuyHeroFXPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_talentBuyHeroFXPrefab);
			}
			return m_talentBuyHeroFXPrefabInstance;
		}
	}

	/// <summary>
	/// No length or contents are enforced here; the array is null or empty unless assigned in the
	/// inspector, and any indexing is up to the caller.
	/// </summary>
	public Color[] m_heroDPSpercentColors;

	// Cauldron upgrade FX
	[TemplateIDField(typeof(GameObject), "cauldronUpgradeFXPrefab")]
	[SerializeField]
	public int m_cauldronUpgradeFXPrefab;
	GameObject m_cauldronUpgradeFXPrefabInstance;
	public GameObject CauldronUpgradeFXPrefab
	{
		get
		{
			if(m_cauldronUpgradeFXPrefabInstance == null)
			{
				m_cauldronUpgradeFXPrefabInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_cauldronUpgradeFXPrefab);
			}
			return m_cauldronUpgradeFXPrefabInstance;
		}
	}
	public float m_cauldronUpgradeFXLifetime;

	[SerializeField, TemplateIDField(typeof(GameObject), "levelUpSpiritIconFXPrefab")]
	public int m_levelUpSpiritIconFXPrefab;
	/// <summary>
	/// Cache for LevelUpSpiritIconFXPrefab; the property reads and writes it under this name.
	/// </summary>
	GameObject m_levelUpSpirtIcon;
	public GameObject LevelUpSpiritIconFXPrefab
	{
		get
		{
			if(m_levelUpSpirtIcon == null)
			{
				m_levelUpSpirtIcon = AssetCacher.Instance.CacheAsset<GameObject>(m_levelUpSpiritIconFXPrefab);
			}
			return m_levelUpSpirtIcon;
		}
	}
	public float m_levelUpSpiritIconFXLifetime;

	[TemplateIDField(typeof(GameObject), "CelebrateUpgrade")]
	[SerializeField]
	public int m_CelebrateUpgrade;
	GameObject m_CelebrateUpgradeInstance;
	/// <summary>
	/// Celebration prefab, resolved on first read; its lifetime default of 3.0 is the field just
	/// below.
	/// </summary>
	public GameObject CelebrateUpgrade
	{
		get
		{
			if(m_CelebrateUpgradeInstance == null)
			{
				m_CelebrateUpgradeInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_CelebrateUpgrade);
			}
			return m_CelebrateUpgradeInstance;
		}
	}
	public float m_iCelebrateLifetime = 3.0f;

	public float m_gameFeastHallTransitionTime = 0.5f;

	// Hidden Objects
	[SerializeField, TemplateIDField(typeof(GameObject), "HiddenObjectsIdleFx")]
	public int m_HiddenObjectsIdleFx;
	GameObject m_HiddenObjectsIdleFxInstance;
	/// <summary>
	/// Idle, click and missed effects for hidden objects are three separate lazy getters with no
	/// low-memory check.
	/// </summary>
	public GameObject HiddenObjectsIdleFx
	{
		get
		{
			if(m_HiddenObjectsIdleFxInstance == null)
			{
				m_HiddenObjectsIdleFxInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_HiddenObjectsIdleFx);
			}
			return m_HiddenObjectsIdleFxInstance;
		}
	}

	[TemplateIDField(typeof(GameObject), "HiddenObjectsClickFx")]
	[SerializeField]
	public int m_HiddenObjectsClickFx;
	GameObject m_HiddenObjectsClickFxInstance;
	public GameObject HiddenObjectsClickFx
	{
		get
		{
			if(m_HiddenObjectsClickFxInstance == null)
			{
				m_HiddenObjectsClickFxInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_HiddenObjectsClickFx);
			}
			return m_HiddenObjectsClickFxInstance;
		}
	}

	[TemplateIDField(typeof(GameObject), "HiddenObjectsMissedFX")]
	[SerializeField]
	public int m_HiddenObjectsMissedFX;
	GameObject m_HiddenObjectsMissedFXInstance;
	public GameObject HiddenObjectsMissedFX
	{
		get
		{
			if(m_HiddenObjectsMissedFXInstance == null)
			{
				m_HiddenObjectsMissedFXInstance = AssetCacher.Instance.CacheAsset<GameObject>(m_HiddenObjectsMissedFX);
			}
			return m_HiddenObjectsMissedFXInstance;
		}
	}

	/// <summary>
	/// Plain tuning numbers with no validation in this class; defaults are 30 for clickable, 20 for
	/// minimum, 1 after a click, 2 after a miss and 3 for the loot spawn offset.
	/// </summary>
	public float m_HiddenObjectsClickableThreshold = 30f;
	public float m_HiddenObjectsMinThreshold = 20f;
	public float m_HiddenObjectstLifetimeAfterClick = 1f;
	public float m_HiddenObjectsLifetimeAfterMiss = 2f;
	public float m_HiddenObjectsLootSpawnOffset = 3f;

	// World AudioSource volume fade times
	[SerializeField]
	protected float m_worldVolumeFadeInTime;
	/// <summary>
	/// Protected field with a get-only property: the inspector and subclasses can set the fade
	/// time, other code can only read it. It has no initializer, so it defaults to 0.
	/// </summary>
	public float WorldVolumeFadeInTime { get { return m_worldVolumeFadeInTime; } }

	// Social Media URLs
	public string m_facebookURL;
	/// <summary>
	/// The three URLs have no defaults and pair by name with the three social link reward amounts
	/// further down.
	/// </summary>
	public string m_twitterURL;
	public string m_everclickerURL;

	[SerializeField]
	protected int m_facebookReminderStars;
	/// <summary>
	/// Both reminder values are read-only outside this class and default to 0 when not set in the
	/// inspector.
	/// </summary>
	public int FacebookReminderStars { get { return m_facebookReminderStars; } }

	[SerializeField]
	protected int m_facebookReminderStage;
	public int FacebookReminderStage { get { return m_facebookReminderStage; } }

	// Total social link rewards
	public int m_facebookSocialLinkRewardAmount = 50;
	/// <summary>
	/// Each social link reward defaults to 50 and is a public field, so scripts can change it at
	/// run time.
	/// </summary>
	public int m_twitterSocialLinkRewardAmount = 50;
	public int m_everclickerSocialLinkRewardAmount = 50;

	// Localization entries
	public LocalizationText m_cannotOpenInTimegateText;

	[SerializeField]
	protected int m_flavorTextRelicThreshold;
	/// <summary>
	/// Read-only threshold, 0 unless set in the inspector; this class only stores it.
	/// </summary>
	public int FlavorTextRelicThreshold { get { return m_flavorTextRelicThreshold; } }

	[SerializeField]
	[LocalizedTextArgument("DAYS"), LocalizedTextArgument("HOURS")]
	protected LocalizationText m_timeDaysHoursText;
	/// <summary>
	/// The five time format texts are tagged with the argument names each one carries, from DAYS
	/// and HOURS down to MILLISECONDS. Unlike the public texts below, they have no initializer in
	/// code.
	/// </summary>
	public LocalizationText TimeDaysHoursText { get { return m_timeDaysHoursText; } }

	[SerializeField]
	[LocalizedTextArgument("HOURS"), LocalizedTextArgument("MINUTES")]
	protected LocalizationText m_timeHoursMinutesText;
	public LocalizationText TimeHoursMinutesText { get { return m_timeHoursMinutesText; } }

	[SerializeField]
	[LocalizedTextArgument("MINUTES"), LocalizedTextArgument("SECONDS")]
	protected LocalizationText m_timeMinutesSecondsText;
	public LocalizationText TimeMinutesSecondsText { get { return m_timeMinutesSecondsText; } }

	[SerializeField]
	[LocalizedTextArgument("SECONDS")]
	protected LocalizationText m_timeSecondsText;
	public LocalizationText TimeSecondsText { get { return m_timeSecondsText; } }

	[SerializeField]
	[LocalizedTextArgument("MILLISECONDS")]
	protected LocalizationText m_timeMillisecondsText;
	public LocalizationText TimeMillisecondsText { get { return m_timeMillisecondsText; } }

	[Tooltip("Default profile icon, used when no player handle has been set")]
	public Texture2D m_defaultProfileIcon;

	[SerializeField]
	private LocalizationText m_playerInfoLoadingText;
	public LocalizationText PlayerInfoLoadingText { get { return m_playerInfoLoadingText; } }

	[SerializeField]
	private LocalizationText m_playerInfoLoadFailedText;
	public LocalizationText PlayerInfoLoadFailedText { get { return m_playerInfoLoadFailedText; } }

	[SerializeField]
	private LocalizationText m_playerNameText;
	public LocalizationText PlayerNameText { get { return m_playerNameText; } }

	/// <summary>
	/// These public texts are created in code with new LocalizationText(), so they are not null
	/// when the component is built from script before any inspector data is applied.
	/// </summary>
	public LocalizationText m_dpsText = new LocalizationText();
	public LocalizationText m_dpsAmountText = new LocalizationText();
	public LocalizationText m_clickDamageText = new LocalizationText();
	public LocalizationText m_clickDamageAmountText = new LocalizationText();

	public LocalizationText m_levelAmountShortText = new LocalizationText();
	public LocalizationText m_levelText = new LocalizationText();

	public LocalizationText m_clickDamageShortText = new LocalizationText();

	public LocalizationText m_dpsPetText = new LocalizationText();

	public LocalizationText m_resetPowerForGemsText = new LocalizationText();

	public LocalizationText m_resetPowerForGemsFailText = new LocalizationText();

	public LocalizationText m_resetAllAbilitiesForGemsText = new LocalizationText();
	public LocalizationText m_resetAllAbilitiesForGemsBtnText = new LocalizationText();

	public LocalizationText m_questRushText = new LocalizationText();
	public LocalizationText m_questEssenceGained = new LocalizationText();

	public LocalizationText m_respecSpiritsForGemsText = new LocalizationText();
	public LocalizationText m_respecSpiritsForGemsBtnText = new LocalizationText();

	[SerializeField]
	private int m_CauldronAlertNumReqTypes = 3;
	/// <summary>
	/// Defaults to 3; private with a get-only property, so only the inspector can change it.
	/// </summary>
	public int CauldronAlertNumReqTypes { get { return m_CauldronAlertNumReqTypes; } }

	/// <summary> The number of fights per level </summary>
	[SerializeField]
	protected int m_fightsPerLevel;
	/// <summary>
	/// Fights per level, mini boss level and boss level have no initializer and read as 0 until set
	/// in the inspector.
	/// </summary>
	public int FightsPerLevel { get { return m_fightsPerLevel; } }

	/// <summary> The mini boss level </summary>
	[SerializeField]
	protected int m_miniBossLevel;
	public int MiniBossLevel { get { return m_miniBossLevel; } }

	/// <summary> The boss level </summary>
	[SerializeField]
	protected int m_bossLevel;
	public int BossLevel { get { return m_bossLevel; } }

	/// <summary> The maximum taps per update </summary>
	[SerializeField]
	protected int m_maximumTapsPerUpdate = 12;
	/// <summary>
	/// Defaults to 12; this class does not apply the cap, it only provides the value.
	/// </summary>
	public int MaximumTapsPerUpdate { get { return m_maximumTapsPerUpdate; } }

	/// <summary> The minimum amount of time a weak spot can be active. </summary>
	[Tooltip ("The minimum amount of time a weak spot can be active.")]
	[SerializeField]
	protected float m_minWeakSpotLifespan = 0.5f;
	/// <summary>
	/// Defaults give weak spots a lifespan between 0.5 and 1.5; nothing here checks that the
	/// minimum stays below the maximum.
	/// </summary>
	public float MinWeakSpotLifespan { get { return m_minWeakSpotLifespan; } }

	/// <summary> The maximum amount of time a weak spot can be active. </summary>
	[Tooltip ("The maximum amount of time a weak spot can be active.")]
	[SerializeField]
	protected float m_maxWeakSpotLifespan = 1.5f;
	public float MaxWeakSpotLifespan { get { return m_maxWeakSpotLifespan; } }

	/// <summary> The amount of time at the end of the weak spot's lifespan when clicking on it doesn't trigger it. </summary>
	[Tooltip ("Time at the end of the weak spot's lifespan where clicks won't trigger it.")]
	[SerializeField]
	protected float m_weakSpotFadeTime = 1.5f;
	/// <summary>
	/// Defaults to 1.5, the same as the default maximum lifespan.
	/// </summary>
	public float WeakSpotFadeTime { get { return m_weakSpotFadeTime; } }

	#region Marketing
	[Header("Marketing")]
	[SerializeField]
	[Tooltip("Amount of Gems awarded when watching a Video Ad from the 'Free Gems' window.")]
	private int m_freeGemsRewardAmount;
	/// <summary>
	/// Both free gem values have no initializer, so the reward and cooldown are 0 unless set in the
	/// inspector.
	/// </summary>
	public int FreeGemsRewardAmount { get { return m_freeGemsRewardAmount; } }

	[SerializeField]
	[Tooltip("Number of seconds before a player can be awarded Free Gems again.")]
	private int m_freeGemsCooldownSeconds;
	public int FreeGemsCooldownSeconds { get { return m_freeGemsCooldownSeconds; } }

	[Tooltip("Whether crown code triggers are enabled.")]
	[SerializeField]
	private bool m_crownCodesEnabled = false;
	/// <summary>
	/// Defaults to false; callers read it to decide whether the crown code trigger lists below are
	/// used.
	/// </summary>
	public bool CrownCodesEnabled { get { return m_crownCodesEnabled; } }

	/// <summary>
	/// Base for crown code triggers: an event string, a tracking ID and the subject and body texts
	/// for the code mail. It is Serializable so Unity can store its subclasses inside the lists on
	/// this component.
	/// </summary>
	[Serializable]
	public class CrownCodeTriggerBase
	{
		[Tooltip("Event to send to the server.")]
		[SerializeField]
		private string m_event = null;
		public string Event { get { return m_event; } }

		[Tooltip("ID used for tracking whether this code has been received.")]
		[SerializeField]
		private int m_id = 0;
		/// <summary>
		/// Defaults to 0, the same as any entry whose ID was never set in the inspector.
		/// </summary>
		public int ID { get { return m_id; } }

		[Tooltip("Message subject for the code mail.")]
		[SerializeField]
		private LocalizationText m_messageSubject = new LocalizationText();
		public LocalizationText MessageSubject { get { return m_messageSubject; } }

		[Tooltip("Message body for the code mail.")]
		[SerializeField]
		private LocalizationText m_messageText = new LocalizationText();
		public LocalizationText MessageText { get { return m_messageText; } }
	}

	/// <summary>
	/// Adds a star count and a level to the base fields; each entry in m_crownCodeTriggers is one
	/// such threshold, and both values default to 0.
	/// </summary>
	[Serializable]
	public class StarLevelCrownCodeTrigger : CrownCodeTriggerBase
	{
		[SerializeField]
		[Tooltip("Star Count needed for this code.")]
		private int m_starCount = 0;
		public int StarCount { get { return m_starCount; } }

		[SerializeField]
		[Tooltip("Level needed for this code.")]
		private int m_level = 0;
		public int Level { get { return m_level; } }
	}

	[Tooltip("List of stars/levels when players are given crown codes.")]
	[SerializeField]
	private List<StarLevelCrownCodeTrigger> m_crownCodeTriggers;
	/// <summary>
	/// Builds a new read-only wrapper over the live list on every call: callers cannot add or
	/// remove entries through it but do see later changes. The list field must not be null, since
	/// AsReadOnly is called on it directly.
	/// </summary>
	public IList<StarLevelCrownCodeTrigger> CrownCodeTriggers { get { return m_crownCodeTriggers.AsReadOnly(); } }

	/// <summary>
	/// Stores its time window as two serialized strings and turns them into DateTime values only
	/// when a property is read.
	/// </summary>
	[Serializable]
	public class LastHitCrownCodeTrigger : CrownCodeTriggerBase
	{
		[SerializeField]
		[Tooltip("date/time start")]
		private string m_startDateTime = null;
		/// <summary>
		/// Parsed again on each read with Convert.ToDateTime, which follows the current culture's
		/// date format; a null string yields DateTime.MinValue and a string that cannot be parsed
		/// throws FormatException.
		/// </summary>
		public DateTime StartDateTime
		{
			get { return Convert.ToDateTime(m_startDateTime); }
		}

		[SerializeField]
		[Tooltip ("date/time end")]
		private string m_endDateTime = null;
		/// <summary>
		/// Parsed the same way as StartDateTime; nothing here checks that the end comes after the
		/// start.
		/// </summary>
		public DateTime EndDateTime
		{
			get { return Convert.ToDateTime(m_endDateTime);  }
		}
	}

	[Tooltip("List of last hit crown code triggers.")]
	[SerializeField]
	private List<LastHitCrownCodeTrigger> m_lastHitCrownCodeTriggers;
	public IList<LastHitCrownCodeTrigger> LastHitCrownCodeTriggers { get { return m_lastHitCrownCodeTriggers.AsReadOnly(); } }
	#endregion Marketing

	#region Audio
	/// <summary>
	/// Pairs a count of active ability sounds with the audio event to fire at that count; both
	/// fields are read-only outside the class.
	/// </summary>
	[Serializable]
	public class AbilityAudioTrigger
	{
		[Tooltip("Number of abilities that must be active to fire this trigger.")]
		[SerializeField]
		private int m_numActiveAbilitySounds = 0;
		public int NumActiveAbilitySounds { get { return m_numActiveAbilitySounds; } }

		[Tooltip("Event to fire when this trigger becomes active.")]
		[SerializeField]
		private string m_audioTriggerEvent = null;
		public string AudioTriggerEvent { get { return m_audioTriggerEvent; } }
	}

	[Header("Audio")]
	[Tooltip("List of triggers that can fire based on number of active ability sounds.")]
	[SerializeField]
	private List<AbilityAudioTrigger> m_abilityAudioTriggers;
	/// <summary>
	/// Read-only wrapper over the live list, made fresh on each call; the list field must be
	/// non-null.
	/// </summary>
	public IList<AbilityAudioTrigger> AbilityAudioTriggers { get { return m_abilityAudioTriggers.AsReadOnly(); } }

	#endregion Audio
	#region Social
	[Header("Social")]
	[Tooltip("Number of HOURS a player has been OFFLINE before removing them as a recommended friend (0 == no removal).")]
	[SerializeField]
	protected int m_recommendedFriendOfflineCutoff;
	public int RecommendedFriendOfflineCutoff { get { return m_recommendedFriendOfflineCutoff; } }

	/// <summary>
	/// One activity label: the maximum number of days since last login and the text to show for it.
	/// This class does not sort the tiers or choose between them.
	/// </summary>
	[Serializable]
	public class FriendActivityTier
	{
		[SerializeField]
		[Tooltip("Maximum number of days since last login for this tier.")]
		private int m_dayCutoff;
		public int DayCutoff { get { return m_dayCutoff; } }

		[SerializeField]
		[Tooltip("Text to use in the friend UI for this tier.")]
		private LocalizationText m_tierText = new LocalizationText();
		public LocalizationText TierText { get { return m_tierText; } }
	}

	[Tooltip("List of possible labels for how active a friend is, and when each should be used.")]
	[SerializeField]
	private List<FriendActivityTier> m_friendActivityTiers;
	public IList<FriendActivityTier> FriendActivityTiers { get { return m_friendActivityTiers.AsReadOnly(); } }

	[Tooltip("How often we check for chat messages when the UI is open")]
	[SerializeField]
	[Header("Chat")]
	private float m_refreshChatOpenTime = 15.0f;
	/// <summary>
	/// The chat refresh defaults are 15 while the UI is open and 60 while it is closed.
	/// </summary>
	public float RefreshChatOpenTime { get { return m_refreshChatOpenTime; } }

	[Tooltip("How often we check for chat messages when the UI is closed")]
	[SerializeField]
	private float m_refreshChatClosedTime = 60.0f;
	public float RefreshChatClosedTime { get { return m_refreshChatClosedTime; } }

	[Tooltip("How far back we check for chat messages")]
	[SerializeField]
	private int m_chatHistoryDays = 7;
	/// <summary>
	/// History range defaults to 7 and the shown message count to 30; both are private with
	/// get-only properties.
	/// </summary>
	public int ChatHistoryDays { get { return m_chatHistoryDays; } }

	[Tooltip("How many chat messages to show")]
	[SerializeField]
	private int m_maxChatMessagesShown = 30;
	public int MaxChatMessagesShown { get { return m_maxChatMessagesShown; } }

	[SerializeField]
	protected LocalizationText m_nowText;
	/// <summary>
	/// Has no initializer, unlike the chat error texts below.
	/// </summary>
	public LocalizationText NowText { get { return m_nowText; } }

	[SerializeField]
	protected LocalizationText m_agoDescriptorText;
	public LocalizationText AgoDescriptorText {  get { return m_agoDescriptorText; } }

	/// <summary>
	/// Pairs a ChatError code with the text to show for it; the code defaults to ChatError.DISABLED
	/// until set.
	/// </summary>
	[Serializable]
	public class ChatErrorMessage
	{
		[SerializeField]
		private ChatError m_errorCode = ChatError.DISABLED;
		public ChatError ErrorCode { get { return m_errorCode; } }

		[SerializeField]
		private LocalizationText m_errorMessage = new LocalizationText();
		public LocalizationText ErrorMessage { get { return m_errorMessage; } }
	}

	[SerializeField]
	private List<ChatErrorMessage> m_chatErrorMessages = new List<ChatErrorMessage>();
	/// <summary>
	/// No lookup is done here; callers search the list for a code, and it may hold several entries
	/// for one code or none at all.
	/// </summary>
	public ReadOnlyCollection<ChatErrorMessage> ChatErrorMessages { get { return m_chatErrorMessages.AsReadOnly(); } }

	[SerializeField]
	private LocalizationText m_defaultChatErrorMessage = new LocalizationText();
	/// <summary>
	/// A separate text kept next to the list; this class does not choose between it and the list
	/// entries.
	/// </summary>
	public LocalizationText DefaultChatErrorMessage { get { return m_defaultChatErrorMessage; } }

	#endregion Social

	#region Guild
	/// <summary>
	/// Referenced directly as a serialized object, not through a template ID, and null unless set
	/// in the inspector.
	/// </summary>
	[Header("Guild")]
	[SerializeField]
	[Space(2)]
	private GuildRulesData m_guildRulesData = null;
	public GuildRulesData GuildRulesData { get { return m_guildRulesData; } }

	[SerializeField]
	private DayOfWeek m_guildEventEndDay = DayOfWeek.Sunday;
	/// <summary>
	/// The end day defaults to Sunday, and the end time below has no initializer, so it is 0 unless
	/// set.
	/// </summary>
	public DayOfWeek GuildEventEndDay { get { return m_guildEventEndDay; } }

	[SerializeField]
	private int m_guildEventEndTime;
	public int GuildEventEndTime { get { return m_guildEventEndTime; } }

	[SerializeField]
	[TemplateIDField(typeof(GuildIconBannerData), "GuildIconBannerData", "GuildIconBannerData")]
	public int m_guildIconBannerData;
	GuildIconBannerData m_guildIconBannerInstance;
	/// <summary>
	/// Lazy getter for the guild icon banner data, cached after the first CacheAsset call.
	/// </summary>
	public GuildIconBannerData GuildIconBannerData
	{
		get
		{
			if(m_guildIconBannerInstance == null)
			{
				m_guildIconBannerInstance = AssetCacher.Instance.CacheAsset<GuildIconBannerData>(m_guildIconBannerData);
			}
			return m_guildIconBannerInstance;
		}
	}

	[SerializeField]
	[TemplateIDField(typeof(PremiumAvatarFrameData), "Premium Avatar Frame Data", "Premium Avatar Frame Data")]
	public int m_premiumAvatarFrameDataTID;
	PremiumAvatarFrameData m_premiumAvatarFrameDataInstance;
	/// <summary>
	/// Same lazy pattern, keyed by m_premiumAvatarFrameDataTID.
	/// </summary>
	public PremiumAvatarFrameData PremiumAvatarFrameData
	{
		get
		{
			if(m_premiumAvatarFrameDataInstance == null)
			{
				m_premiumAvatarFrameDataInstance = AssetCacher.Instance.CacheAsset<PremiumAvatarFrameData>(m_premiumAvatarFrameDataTID);
			}
			return m_premiumAvatarFrameDataInstance;
		}
	}

	[SerializeField]
	private int m_maxShownGuilds = 20;
	/// <summary>
	/// The guild list defaults to 20 entries and one leader and one officer; all three are
	/// read-only outside the class.
	/// </summary>
	public int MaxShownGuilds { get { return m_maxShownGuilds; } }

	[SerializeField]
	private int m_maxGuildLeaders = 1;
	public int MaxGuildLeaders { get { return m_maxGuildLeaders; } }

	[SerializeField]
	private int m_maxGuildOfficers = 1;
	public int MaxGuildOfficers { get { return m_maxGuildOfficers; } }

	[SerializeField]
	private float m_refreshGuildListCooldown = 5.0f;
	/// <summary>
	/// Defaults to 5; this class only stores the cooldown, it does not time anything.
	/// </summary>
	public float RefreshGuildListCooldown { get { return m_refreshGuildListCooldown; } }

	[SerializeField]
	private string m_defaultGuildIcon = "Icon_Guild_DiagStripe_04";
	/// <summary>
	/// The string is kept as it stands and returned unchanged by DefaultGuildIcon.
	/// </summary>
	public string DefaultGuildIcon { get { return m_defaultGuildIcon; } }

	/// <summary>
	/// Pairs a GuildErrorCode with its message text, mirroring ChatErrorMessage for guild calls.
	/// </summary>
	[Serializable]
	public class GuildErrorMessage
	{
		[SerializeField]
		private GuildErrorCode m_errorCode;
		public GuildErrorCode ErrorCode { get { return m_errorCode; } }

		[SerializeField]
		private LocalizationText m_errorMessage = new LocalizationText();
		public LocalizationText ErrorMessage { get { return m_errorMessage; } }
	}

	[SerializeField]
	private List<GuildErrorMessage> m_errorMessages = new List<GuildErrorMessage>();
	/// <summary>
	/// Although it is named generically, this property holds only the guild error messages; chat
	/// errors are in ChatErrorMessages.
	/// </summary>
	public ReadOnlyCollection<GuildErrorMessage> ErrorMessages { get { return m_errorMessages.AsReadOnly(); } }

	[SerializeField]
	private LocalizationText m_defaultGuildErrorMessage = new LocalizationText();
	public LocalizationText DefaultGuildErrorMessage { get { return m_defaultGuildErrorMessage; } }

	[SerializeField]
	private LocalizationText m_updateRequestMessage = new LocalizationText();
	public LocalizationText UpdateRequestMessage { get { return m_updateRequestMessage; } }

	[SerializeField]
	private LocalizationText m_updateReqestTitle = new LocalizationText();
	/// <summary>
	/// Property and field share the same name as written, so callers must use UpdateReqestTitle.
	/// </summary>
	public LocalizationText UpdateReqestTitle { get { return m_updateReqestTitle; } }

	[SerializeField]
	private LocalizationText m_premiumAvatarRewardMessage = new LocalizationText();
	public LocalizationText PremiumAvatarRewardMessage { get { return m_premiumAvatarRewardMessage; } }

	[SerializeField]
	private LocalizationText m_premiumAvatarRewardTitle = new LocalizationText();
	public LocalizationText PremiumAvatarRewardTitle { get { return m_premiumAvatarRewardTitle; } }

	[SerializeField]
	private int m_guildUpdateInfoEverLevel = 5;
	/// <summary>
	/// Defaults to 5 and is exposed read-only.
	/// </summary>
	public int GuildUpdateInfoEverLevel { get { return m_guildUpdateInfoEverLevel; } }

	[SerializeField]
	private float m_refreshMemberListTime = 45.0f;
	/// <summary>
	/// The member list and guild leaderboard refresh defaults are both 45, and pending requests
	/// below default to 60.
	/// </summary>
	public float RefreshMemberListTime { get { return m_refreshMemberListTime; } }

	[SerializeField]
	private float m_refreshGuildLeaderboardTime = 45.0f;
	public float RefreshGuildLeaderboardTime { get { return m_refreshGuildLeaderboardTime; } }

	[SerializeField]
	private float m_refreshGuildPendingRequests = 60.0f;
	public float RefreshGuildPendingRequests { get { return m_refreshGuildPendingRequests; } }

	[SerializeField]
	private LocalizationText m_leaderText;
	public LocalizationText LeaderText { get { return m_leaderText; } }

	[SerializeField]
	private LocalizationText m_memberJoinedEventMessage;
	public LocalizationText MemberJoinedEventMessage { get { return m_memberJoinedEventMessage; } }

	[SerializeField]
	[TemplateIDField(typeof(GuildPointTemplate), "Guild Point Template", "Holds data associated with guild points")]
	public int m_guildPointTemplate;
	GuildPointTemplate m_guildPointTemplateInstance;
	/// <summary>
	/// Lazy getter for the guild point template, loaded once from m_guildPointTemplate and reused.
	/// </summary>
	public GuildPointTemplate GuildPointTemplate
	{
		get
		{
			if(m_guildPointTemplateInstance == null)
			{
				m_guildPointTemplateInstance = AssetCacher.Instance.CacheAsset<GuildPointTemplate>(m_guildPointTemplate);
			}
			return m_guildPointTemplateInstance;
		}
	}
	#endregion Guild

	#region Quests

	/// <summary>
	/// The element at index n is the duration after n completed quests; only GetQuestDurationAt
	/// reads this array, and its default holds one entry of 10.
	/// </summary>
	[SerializeField]
	protected int[] m_secondsToCompleteQuest = { 10 };

	/// <summary>
	/// Returned for any completed count outside the array, including negative counts.
	/// </summary>
	[SerializeField]
	protected int m_defaultSecondsToCompleteQuest = 120;

	#endregion

	#region Boosts

	/// <summary>
	/// One upgrade rule per boost item type: how many boosts are spent and how many upgraded boosts
	/// are given back.
	/// </summary>
	[Serializable]
	public class BoostUpgradeData
	{
		[Tooltip("Item type of the boost to use for this upgrade data")]
		[SerializeField]
		private ItemAsset.ItemType m_itemType;
		public ItemAsset.ItemType ItemType { get { return m_itemType; } }

		[Tooltip("Number of boosts needed to upgrade to the next version of the boost")]
		[SerializeField]
		private int m_boostAmountNeeded;
		public int BoostAmountNeeded { get { return m_boostAmountNeeded; } }

		[Tooltip("Number of upgrade boosts to create from the boosts spent")]
		[SerializeField]
		private int m_boostAmountGiven;
		public int BoostAmountGiven { get { return m_boostAmountGiven; } }
	}

	/// <summary>
	/// No public accessor exposes this list; only GetBoostUpgradeData reads it.
	/// </summary>
	[Tooltip("Upgrade boost data list by boost type")]
	[SerializeField]
	private List<BoostUpgradeData> m_boostUpgradeData = new List<BoostUpgradeData>();

	#endregion Boosts

	#region Boss/Tutorial

	/// <summary>
	/// The boss and tutorial rotation durations are separate from the normal minimum and maximum
	/// below.
	/// </summary>
	[Tooltip("The minimum amount of time it takes in seconds to rotate to the next boss wedge.")]
	[SerializeField]
	protected float m_bossRotationDuration = 4.5f;
	public float BossRotationDuration { get { return m_bossRotationDuration; } }

	[Tooltip("The minimum amount of time it takes in seconds to rotate to the next tutorial wedge.")]
	[SerializeField]
	protected float m_tutorialWedgeDuration = 3f;
	public float TutorialWedgeDuration { get { return m_tutorialWedgeDuration; } }

	[Tooltip("The minimum amount of time it takes in seconds to rotate to the next non-boss non-tutorial wedge.")]
	[SerializeField]
	protected float m_normalMinRotationDuration = 0.2f;
	public float NormalMinRotationDuration { get { return m_normalMinRotationDuration; } }

	[Tooltip("The maximum amount of time it takes in seconds to rotate to the next non-boss non-tutorial wedge.")]
	[SerializeField]
	protected float m_normalMaxRotationDuration = 1.5f;
	public float NormalMaxRotationDuration { get { return m_normalMaxRotationDuration; } }

	/// <summary>
	/// The default kill speed minimum and maximum are both 0.1.
	/// </summary>
	[Tooltip("The amount of time the player can take in order for the wedge rotation to be as fast as possible.")]
	[SerializeField]
	protected float m_minEnemyKillSpeed = 0.1f;
	public float MinEnemyKillSpeed { get { return m_minEnemyKillSpeed; } }

	[Tooltip("The amount of time the player must take in order for the wedge rotation to be as slow as possible.")]
	[SerializeField]
	protected float m_maxEnemyKillSpeed = 0.1f;
	public float MaxEnemyKillSpeed { get { return m_maxEnemyKillSpeed; } }
	#endregion Boss/Tutorial

	#region Notifications
	/// <summary>
	/// Only the raw template ID is exposed; unlike the lazy getters above, no property loads the
	/// popup.
	/// </summary>
	[SerializeField]
	[TemplateIDField(typeof(UnityEngine.GameObject), "Push Notification Popup", "The menu to present the user before asking the OS to enable Push Notifications.")]
	protected int m_pushNotificationSoftSellPopUpTID;
	public int PushNotificationSoftSellPopUpTID { get { return m_pushNotificationSoftSellPopUpTID; } }
	#endregion

	//Returns the set amount of seconds for a quest, if no timer has been set the default length is returned
	public long GetQuestDurationAt(long a_questsCompleted)
	{
		// Uses the count as an index when it falls inside the array, otherwise the default. With
		// the default array { 10 }: 0 gives 10, 1 gives 120, and -1 gives 120. The int values are
		// widened to long on return.
		return  a_questsCompleted >= 0 && a_questsCompleted < m_secondsToCompleteQuest.Length ?
				m_secondsToCompleteQuest[a_questsCompleted] : m_defaultSecondsToCompleteQuest;
	}

	/// <summary>
	/// Linear search that returns the first entry whose ItemType equals the boost's ItemBaseType,
	/// or null when the boost is null or nothing matches.
	/// </summary>
	public ClientConstants.BoostUpgradeData GetBoostUpgradeData(BoostAsset a_boost)
	{
		BoostUpgradeData result = null;
		if(a_boost != null)
		{
			foreach(BoostUpgradeData data in m_boostUpgradeData)
			{
				// Null entries in the serialized list are skipped instead of dereferenced; if two
				// entries share an item type, the earlier one wins because of the break.
				if(data != null && data.ItemType == a_boost.ItemBaseType)
				{
					result = data;
					break;
				}
			}
		}
		return result;
	}
}
