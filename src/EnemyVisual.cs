/*
 * Drives the on-screen presentation of one enemy described by a FightData: offset scale, material
 * and gradient tint, display names, camera triggers, animation triggers, sounds, and pooled freeze
 * and death effects. Init stores the data and sizes the offset transform, then UpdateVisual picks
 * the material, builds the names and sets camera triggers. After that, callers drive the enemy
 * through Translate, Freeze, OnAttacked, OnAttack and OnDeath. Update advances the per-frame
 * state: the timed move set by Translate, spinning, the freeze countdown, and the approach scaling
 * that grows a non-boss as its z nears the game's enemy position. PlayDeath hands the GameObject
 * back to the pool, so Init resets spin, approach and spawn-sound state for reuse.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Logger = Platform.Logging.Logger;

public class EnemyVisual : MonoBehaviour, IEventSystemHandler
{
	public const string SUBSYSTEM = "EnemyVisual";
	public const string ANIM_SPAWN = "Spawn";
	public const string ANIM_RESPAWN_RAND = "Respawn";
	public const string ANIM_RESPAWN_TRIGGER = "RespawnTrigger";
	public const string ANIM_DEATH = "Death";
	public const string ANIM_ATTACK = "Attack";
	public const string ANIM_GETHIT_O1 = "GetHit_01";
	public const string ANIM_GETHIT_O2 = "GetHit_02";
	public const string ANIM_GETHIT_O3 = "GetHit_03";

	public const string BOSS_DEATH_SFX = "Death_BossExplosion";
	public const string ENEMY_DEATH_SFX = "Death_Enemy";
	/// <summary>
	/// Passed as the second argument to Game.PlaySoundByName with both the boss and the normal
	/// death sound in PlayDeathFX.
	/// </summary>
	public const int GENERIC_GETHIT_SFX_ID = 49700711;

	[SerializeField]
	private Animator           anim;
	[SerializeField]
	private LocalizationText   m_enemyName;
	[SerializeField]
	[TemplateIDField(typeof(MaterialReferenceTemplate), "Silver Material Data", "Silver Material Data")]
	private int m_silverMaterialTID;
	[SerializeField]
	[TemplateIDField(typeof(MaterialReferenceTemplate), "Gold Material Data", "Gold Material Data")]
	private int m_goldMaterialTID;
	[SerializeField]
	[TemplateIDField(typeof(MaterialReferenceTemplate), "Timescar Material Data", "Timescar Material Data")]
	private int m_timescarMaterialTID;
	[SerializeField]
	[TemplateIDField(typeof(MaterialReferenceTemplate), "Default Material Data", "Default Material Data")]
	private int m_defaultMaterialTID;
	[SerializeField]
	private float              m_attackLengthInSec;
	[SerializeField]
	private float              m_enemyObjectPoolReclaimDelay = 1.0f;
	[SerializeField]
	private Vector3            m_heroAttachPosition          = new Vector3(0, 0, -1);
	[SerializeField]
	private float              m_invertedPositionOffset      = 3.0f;
	[SerializeField]
	private float              m_bossScale = -1;
	[SerializeField]
	private float              m_spawnAheadScaler = 0.1f;

	[SerializeField]
	private SpecificSoundGroup m_soundSpawn;
	[SerializeField]
	private SpecificSoundGroup m_soundSpawnBoss;
	[SerializeField]
	private SpecificSoundGroup m_soundDeath;
	[SerializeField]
	private SpecificSoundGroup m_soundDeathBoss;
	[SerializeField]
	private SpecificSoundGroup m_soundAttackBoss;

	/// <summary>
	/// Set only by Init; until then every flag property below reads false and Enemy and MobData
	/// read null.
	/// </summary>
	public FightData Data
	{
		get; protected set;
	}

	public Simulation.Enemy Enemy
	{
		get { return Data == null ? null : Data.Sim; }
	}

	public EncounterAsset.Mob MobData
	{
		get { return Data == null ? null : Data.MobData; }
	}

	public bool Boss
	{
		get { return Data != null && Data.Boss; }
	}

	public bool Golden
	{
		get { return Data != null && Data.Golden; }
	}

	public bool Silver
	{
		get { return Data != null && Data.Silver; }
	}

	public bool Timescar
	{
		get { return Data != null && Data.Timescar; }
	}
	public bool TimeDevourer
	{
		get { return Data != null && Data.TimeDevourer; }
	}
	public bool TimeGate
	{
		get { return Data != null && Data.TimeGate; }
	}

	public string EnemyName
	{
		get; protected set;
	}

	public string CurrentName
	{
		get; protected set;
	}

	public Vector3 AttachHeroPosition
	{
		get { return RootTrans.position + m_heroAttachPosition; }
	}

	public float AttackLength
	{
		// Example: 0.005 gives 1.0, and 0.8 gives 0.8.
		get { return m_attackLengthInSec > 0.01f ? m_attackLengthInSec : 1.0f; }
	}

	public Transform RootTrans
	{
		get { if (m_cachedRootTrans == null) {m_cachedRootTrans = transform;} return m_cachedRootTrans; }
	}

	public Transform OffsetTrans
	{
		get
		{
			if( m_cachedOffsetTrans == null )
			{
				// Looked up by the name "Transform" and cached. The cache test is on null, so a
				// failed lookup is retried on every access.
				m_cachedOffsetTrans = gameObject.GetComponentWithName<Transform>( "Transform", false );
			}
			return m_cachedOffsetTrans;
		}
	}

	private Transform		m_cachedRootTrans;
	private Transform		m_cachedOffsetTrans;

	/// <summary>
	/// Z distance between the first approach position and the resting position. Zero means not yet
	/// measured, and Init resets it for each spawn.
	/// </summary>
	private float			m_totalZ;

	/// <summary>
	/// Hit option played last, so PlayHitAnimation can avoid repeating it; -1 means none yet.
	/// </summary>
	private int				m_lastHitAnim = -1;
	private Vector3			m_target;
	private Vector3			m_startPos;
	private float			m_startTime;
	/// <summary>
	/// Positive only while a Translate move is running; Update sets it to zero when the move ends.
	/// </summary>
	private float			m_duration;

	private bool			m_isFrozen;
	private GameObject		m_freezeFX;
	/// <summary>
	/// Seconds left frozen; Update counts it down and Freeze extends it.
	/// </summary>
	private float			m_freezeDuration;

	private SkinnedMeshRenderer m_meshRender;
	private BakedTexture		m_bakedTexture;

	/// <summary>
	/// True once the spawn sound has played for this spawn, so Update plays it at most once during
	/// the approach.
	/// </summary>
	private bool			m_spawnPlayed;

	/// <summary>
	/// Template id last applied by UpdateMaterial, or tid.NULL. ClearBakedTexture reads it to
	/// decide whether the renderer's material should be destroyed.
	/// </summary>
	private int				m_currentMaterialTID;

	private bool			m_inverted;

	private Vector3			m_spinRotation;
	private bool			m_spinning;
	private float			m_spinSpeed;

	/// <summary>
	/// Vector3.zero marks the value as not yet captured; SetOffsetTransform stores the prefab's
	/// offset scale on its first run.
	/// </summary>
	private Vector3			m_defaultScale = Vector3.zero;

	/// <summary>
	/// Caches the first SkinnedMeshRenderer and BakedTexture found in children. SetMaterial and
	/// OnBakedTextureLoaded depend on them.
	/// </summary>
	private void Awake()
	{
		if (m_meshRender == null)
		{
			m_meshRender = GetComponentInChildren<SkinnedMeshRenderer>();
		}

		if (m_bakedTexture == null)
		{
			m_bakedTexture = GetComponentInChildren<BakedTexture>();
		}
	}

	private void OnDestroy()
	{
		ClearBakedTexture();
	}

	/// <summary>
	/// Destroys the renderer's material only when a template material was applied, then clears the
	/// id so a second call does nothing.
	/// </summary>
	private void ClearBakedTexture()
	{
		if (!tid.IsNull(m_currentMaterialTID))
		{
			Material material = m_meshRender.material;
			m_meshRender.material = null;
			UnityEngine.Object.Destroy(material);
		}

		m_currentMaterialTID = tid.NULL;
	}

	/// <summary>
	/// A positive FightData.ScaleAdditive replaces the a_additiveScale argument. Example:
	/// ScaleAdditive 0 with argument 1.5 multiplies the offset scale by 1.5, while ScaleAdditive 2
	/// multiplies it by 2 whatever is passed.
	/// </summary>
	public void Init(FightData a_fightData, bool a_playSpawn, float? a_additiveScale)
	{
		Data = a_fightData;

		if (a_fightData.ScaleAdditive > 0)
		{
			a_additiveScale = a_fightData.ScaleAdditive;
		}

		SetOffsetTransform(a_additiveScale);

		UpdateVisual();

		if (m_spinning)
		{
			StopSpin();
		}

		// A non-boss that skips the spawn animation starts tiny, so the approach scaling in Update
		// can grow it from there.
		if (!a_playSpawn && !Boss)
		{
			RootTrans.localScale = new Vector3(m_spawnAheadScaler, m_spawnAheadScaler, m_spawnAheadScaler);
		}
		m_totalZ = 0.0f;

		if (a_playSpawn)
		{
			PlaySpawn();
		}
		if( TimeDevourer )
		{
			// match the idle scale to what it should be
			base.transform.localScale = Vector3.one;
		}
		// When the spawn was played here, the spawn sound has already sounded, so Update won't
		// play it again during the approach.
		m_spawnPlayed = a_playSpawn;
	}

	private void SetOffsetTransform(float? a_additiveScale)
	{
		if (OffsetTrans == null)
		{
			return;
		}

		if (m_defaultScale == Vector3.zero)
		{
			m_defaultScale = OffsetTrans.localScale;
		}

		// Time Devourer bosses keep the default scale. The else branch restores a boss or additive
		// scale left over from an earlier use of this pooled object. Example: default 1, boss
		// scale 2, additive 1.5 gives 3.
		if (Boss && !TimeDevourer)
		{
			if (m_bossScale <= 0.0)
			{
				Logger.LogError(SUBSYSTEM, string.Format("Boss Scale is invalid [{0}]. The value must be set in the prefab. {1}", m_bossScale, ToString()));
			}
			else
			{
				OffsetTrans.localScale = new Vector3(m_bossScale, m_bossScale, m_bossScale);
			}
		}
		else if (OffsetTrans.localScale != m_defaultScale)
		{
			OffsetTrans.localScale = m_defaultScale;
		}

		if (a_additiveScale.HasValue)
		{
			OffsetTrans.localScale *= a_additiveScale.Value;
		}
	}

	private void UpdateMaterial(int a_materialTID)
	{
		// If the template can't be loaded, the previous material and m_currentMaterialTID stay as
		// they were.
		MaterialReferenceTemplate mat = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<MaterialReferenceTemplate>(a_materialTID);

		if (mat == null)
		{
			return;
		}

		m_meshRender.material = mat.MaterialRef;
		m_currentMaterialTID = a_materialTID;
	}

	/// <summary>
	/// Golden and Silver use only their template material and turn the baked texture off. Every
	/// other enemy hides the renderer until the baked gradient texture reports loaded.
	/// </summary>
	private void SetMaterial()
	{
		if(m_meshRender == null)
		{
			return;
		}

		int templateId = m_defaultMaterialTID;
		if (Golden)
		{
			templateId = m_goldMaterialTID;
		}
		else if (Silver)
		{
			templateId = m_silverMaterialTID;
		}
		else if (Timescar)
		{
			templateId = m_timescarMaterialTID;
		}

		UpdateMaterial(templateId);

		if (Golden || Silver)
		{
			if (m_bakedTexture != null)
			{
				m_bakedTexture.DisableRequest();
			}
		}
		else
		{
			// set bakedmaterial to override the material with special gradients
			EncounterAsset.GradientNames gradName = EncounterAsset.GradientNames.Default;
			if (Timescar)
			{
				gradName = EncounterAsset.GradientNames.Timescar; 
			}
			else if (MobData != null)
			{
				gradName = MobData.GetRandomGradient();
			}

			m_meshRender.enabled = false;
			if (m_bakedTexture != null)
			{
				// OnBakedTextureLoaded removes this subscription when it runs, and it is what
				// enables the renderer again.
				m_bakedTexture.OnLoaded += OnBakedTextureLoaded;
				m_bakedTexture.SetGradientByName(gradName.ToString());
			}
		}
	}

	/// <summary>
	/// For Timescar, the baked texture of the first target is copied onto a fresh timescar
	/// material, so the tint survives the swap. The cache entry for the last applied template is
	/// then released.
	/// </summary>
	private void OnBakedTextureLoaded()
	{
		if (m_bakedTexture != null)
		{
			m_bakedTexture.OnLoaded -= OnBakedTextureLoaded;
		}

		m_meshRender.enabled = true;

		// If we're creating a Timescar enemy, we take the texture which was generated with our bakedtexture
		// and re-apply it to the regular timescar material.
		if (Timescar)
		{
			if (m_bakedTexture == null)
			{
				Logger.LogError(SUBSYSTEM, "OnBakedTextureLoaded - Unable to apply timescar tinted texture because BakedText is null");
				return;
			}
			if (!m_bakedTexture.HasValidTargets)
			{
				Logger.LogError(SUBSYSTEM, "OnBakedTextureLoaded - Unable to apply timescar tinted texture because BakedText contains no targets");
				return;
			}
			MaterialTarget target = m_bakedTexture.Targets[0];

			if (target == null || target.DynamicMat == null || target.DynamicMat.mainTexture == null)
			{
				Logger.LogError(SUBSYSTEM, "OnBakedTextureLoaded - Unable to apply timescar tinted texture because the dynamic material is invalid");
				return;
			}

			Texture bakedSkinTexture = target.DynamicMat.mainTexture;
			UpdateMaterial(m_timescarMaterialTID);
			m_meshRender.material.mainTexture = bakedSkinTexture;
		}
		// Releases whichever template id UpdateMaterial applied last, which is the timescar one in
		// the Timescar case.
		Platform.Utility.MonoSingleton<AssetCacher>.Instance.ClearItemFromCache(m_currentMaterialTID);
	}

	/// <summary>
	/// EnemyName comes from the mob's name override, or from the localized text field when that is
	/// empty. CurrentName wraps it in the modifier format, checking Timescar, then Golden, Silver
	/// and TimeGate.
	/// </summary>
	private void SetNames()
	{
		if (MobData != null)
		{
			EnemyName = MobData.GetNameOverride();
		}

		if (String.IsNullOrEmpty(EnemyName))
		{
			EnemyName = m_enemyName.Text;
		}

		L10N.MadlibBlock block = new L10N.MadlibBlock();
		block.AddArg("Name", EnemyName);

		if (Timescar)
		{
			CurrentName = Singleton<StringTable>.Instance().GetStringWithFormat( new STKey("Enemy","ModifierTimescar"), block );
		}
		else if (Golden)
		{
			CurrentName = Singleton<StringTable>.Instance().GetStringWithFormat( new STKey("Enemy","ModifierGolden"), block );
		}
		else if (Silver)
		{
			CurrentName = Singleton<StringTable>.Instance().GetStringWithFormat( new STKey("Enemy","ModifierSilver"), block );
		}
		else if (TimeGate)
		{
			int currKills = 0;
			int currHits = 0;
			int killsNeeded = 0;

			if (Game.instance != null
			    && Game.instance.Combat != null
				&& Game.instance.Combat.TimeGates != null
				&& Game.instance.Combat.TimeGates.TimeGate != null)
			{
				currKills = (int)Game.instance.Combat.TimeGates.CurrentBattle;
				currHits = Game.instance.Combat.TimeGates.TimeGate.TotalKillsAcquired;
				killsNeeded = Game.instance.Combat.TimeGates.TimeGate.TotalKillsNeeded;
			}

			// Example: CurrentBattle 2, TotalKillsAcquired 5 and TotalKillsNeeded 10 give Count 7
			// and MaxCount 10. If any object in the chain is missing, both values are 0.
			block.AddArg("Count", currHits + currKills);
			block.AddArg("MaxCount", killsNeeded);
			CurrentName = Singleton<StringTable>.Instance().GetStringWithFormat( new STKey("Enemy","ModifierTimeGate"), block );
		}
		else
		{
			CurrentName = EnemyName;
		}
	}

	private void Update()
	{
		if (m_duration > 0.0f)
		{
			// Progress since Translate, clamped to 0 to 1. Example: duration 2 with 1 second
			// elapsed gives t 0.5, which is halfway.
			var t = Mathf.Clamp01((Time.timeSinceLevelLoad - m_startTime) / m_duration);
			RootTrans.position = Vector3.Lerp(m_startPos, m_target, t);

			if (t >= 1.0f)
			{
				// Snaps to the exact target and clears the duration so the move stops.
				RootTrans.position = Vector3.Lerp(m_startPos, m_target, 1.0f);
				m_duration         = 0.0f;
			}
		}

		if (m_spinning)
		{
			RootTrans.Rotate(m_spinRotation, m_spinSpeed);
		}

		if (m_isFrozen)
		{
			m_freezeDuration -= Time.deltaTime;
			if (m_freezeDuration <= 0.0f)
			{
				UnFreeze();
			}
		}

		// Slowly grow the proportions on the enemy as it gets closer to its resting position.
		if (!Boss && Game.instance != null && RootTrans.position != Game.instance.m_enemyPosition)
		{
			Vector3 pos = RootTrans.position;
			// Equal z with a different x or y leaves the scale alone. This also keeps m_totalZ
			// from being measured as zero, which would break the division below.
			if (pos.z == Game.instance.m_enemyPosition.z)
			{
				return;
			}

			// The first approach frame records the full z distance; later frames measure against
			// it.
			if (m_totalZ == 0.0f)
			{
				m_totalZ = RootTrans.position.z - Game.instance.m_enemyPosition.z;
			}
			// Fraction of the z distance already covered. Example: m_totalZ 10 with 4 left gives
			// 0.6. The measuring frame itself gives 0.
			float scale = (m_totalZ - (RootTrans.position.z - Game.instance.m_enemyPosition.z)) / m_totalZ;
			// The spawn sound plays once, when the fraction first passes the game's threshold.
			if (!m_spawnPlayed && scale > Game.instance.m_enemyRotationSpawnSfxScale)
			{
				PlaySpawnSound();
				m_spawnPlayed = true;
			}
			RootTrans.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// Sound groups are chosen by the Boss flag of the current Data, the same choice PlaySpawnSound
	/// and PlayDeathSound make.
	/// </summary>
	public void Preload(bool a_isBoss)
	{
		GameUtils.PreloadSound(!Boss ? m_soundSpawn : m_soundSpawnBoss, "EnemyVisual::PreloadSpawnSoundCR");
		GameUtils.PreloadSound(!Boss ? m_soundDeath : m_soundDeathBoss, "EnemyVisual::PreloadDeathSoundCR");
	}

	public void UpdateVisual()
	{
		SetMaterial();
		SetNames();
		UpdateCameraVisuals();
	}

	/// <summary>
	/// Time Devourer takes precedence over Timescar, and other enemies send no trigger. OnAttack
	/// and OnDeath send Timescar_Disabled.
	/// </summary>
	public void UpdateCameraVisuals()
	{
		if( TimeDevourer ) 
		{
			Game.instance.SetTriggerOnCurrentCamera("TD_Enabled");
		}
		else if( Timescar )
		{
			Game.instance.SetTriggerOnCurrentCamera("Timescar_Enabled");
		}
	}

	/// <summary>
	/// Update interpolates from the current root position, taken after the inverted lift. A
	/// duration of zero or less becomes 0.001, so the move still runs and finishes on the next
	/// frame.
	/// </summary>
	public void Translate(Vector3 a_target, float a_duration)
	{
		m_startTime = Time.timeSinceLevelLoad;
		if (m_inverted)
		{
			RootTrans.position += Vector3.up * m_invertedPositionOffset;
		}
		m_startPos = RootTrans.position;
		m_target   = a_target;
		m_duration = a_duration;
		if (m_duration <= 0)
		{
			m_duration = 0.001f;
		}
	}

	/// <summary>
	/// A false a_show makes the enemy vanish without animation. UnFreeze runs first so a frozen
	/// animator gets its speed back before the death trigger.
	/// </summary>
	public void OnDeath(bool a_show)
	{
		UnFreeze();
		PlayDeath(!a_show);
		StopAllCoroutines();

		if (Timescar)
		{
			Game.instance.SetTriggerOnCurrentCamera("Timescar_Disabled");
		}
	}

	/// <summary>
	/// Plays the attack trigger and the boss attack sound group, then turns the Timescar camera
	/// effect off.
	/// </summary>
	public void OnAttack()
	{
		PlayAttack();
		if (Timescar)
		{
			Game.instance.SetTriggerOnCurrentCamera("Timescar_Disabled");
		}
	}

	/// <summary>
	/// Any nonzero component triggers a hit animation and its own damage display. The rest, a_dmg
	/// minus direct damage, appears as DPS only when there was no click attack or crit. Example:
	/// dmg 100 and direct 30, with attack and crit 0, show 30 as crit-style and 70 as DPS.
	/// </summary>
	public void OnAttacked(BigInteger a_dmg, BigInteger a_attack, BigInteger a_crit, BigInteger a_directDamage, BigInteger a_petDamage)
	{
		if (a_attack > 0 || a_crit > 0 || a_directDamage != 0 || a_petDamage != 0)
		{
			PlayGetHit();
		}

		if (a_attack > 0)
		{
			Game.instance.CreateDamageDisplay(a_attack, Game.DamageDisplayType.ClickDamage, false);
		}

		if (a_crit > 0)
		{
			Game.instance.CreateDamageDisplay(a_crit, Game.DamageDisplayType.ClickDamageCrit, true);
		}

		if (a_directDamage != 0)
		{
			Game.instance.CreateDamageDisplay(a_directDamage, Game.DamageDisplayType.ClickDamageCrit, false);
		}

		if (a_petDamage != 0)
		{
			Game.instance.CreateDamageDisplay(a_petDamage, Game.DamageDisplayType.PetDamage, false);
		}

		BigInteger dpsDamage = a_dmg - a_directDamage;
		if (!dpsDamage.IsZero() && a_attack.IsZero() && a_crit.IsZero())
		{
			Game.instance.CreateDamageDisplay(dpsDamage, Game.DamageDisplayType.DPS, false);
		}

		if (Boss)
		{
			EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_BOSS_HEALTH_CHANGE);
			EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_CUSTOM_CONDITION_CHECK);
		}

	}

	/// <summary>
	/// Freezing again extends the time instead of restarting it. Example: Freeze(2), then Freeze(3)
	/// one second later, leaves 4 seconds. The animator stops only after the client's freeze wait
	/// time, in OnFreeze.
	/// </summary>
	public void Freeze(float a_duration)
	{
		if (m_isFrozen)
		{
			m_freezeDuration += a_duration;
		}
		else
		{
			m_freezeDuration = a_duration;

			// Must come before m_isFrozen is set, because PlayGetHit does nothing while frozen.
			PlayGetHit();
			m_isFrozen  = true;

			if (!m_freezeFX)
			{
				m_freezeFX = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.VampireEnemyFreezeFX,  null, RootTrans.position);
			}
			GameUtils.AddTimer(OnFreeze, "EV:OnFreeze", Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_enemyFreezeWaitTime);
		}
	}

	/// <summary>
	/// The timer can fire after UnFreeze, and this guard keeps the animator running in that case.
	/// </summary>
	private void OnFreeze()
	{
		if (!m_isFrozen)
			return;

		anim.speed = 0.0f;
	}

	/// <summary>
	/// Does nothing when not frozen, so OnDeath can call it every time. Otherwise it restores
	/// animator speed 1 and returns the freeze FX to the pool.
	/// </summary>
	public void UnFreeze()
	{
		if (!m_isFrozen)
			return;

		m_isFrozen      = false;
		m_freezeDuration = 0.0f;

		if(anim)
			anim.speed = 1.0f;

		if (m_freezeFX)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.ReturnObject(m_freezeFX);
			m_freezeFX = null;
		}
	}

	public void ResetRotation()
	{
		m_inverted = false;
		RootTrans.localRotation = new Quaternion(0,0,0,0); 
	}

	/// <summary>
	/// Update rotates the root by a_speed degrees about a_rotation on every frame, not per second,
	/// until StopSpin.
	/// </summary>
	public void SetSpin(Vector3 a_rotation, float a_speed)
	{
		m_spinning = true;
		m_spinRotation = a_rotation;
		m_spinSpeed = a_speed;
	}

	public void StopSpin()
	{
		m_spinning = false;
		ResetRotation();
	}

	/// <summary>
	/// While inverted, Translate raises the start position by m_invertedPositionOffset;
	/// ResetRotation clears the flag.
	/// </summary>
	public void Invert()
	{
		m_inverted = true;
		RootTrans.localRotation = new Quaternion(0, 0, 180.0f, 1);
	}
	
#region Callable Actions

	public void PlaySpawn()
	{
		PlaySpawnAnimation();
		PlaySpawnSound();
	}

	public void PlayRandomRespawn()
	{
		PlayRandomRespawnAnimation();
	}

	/// <summary>
	/// A vanish deactivates the object at once and lets the pool reclaim it after 1 second. A
	/// visible death plays animation and sound and waits m_enemyObjectPoolReclaimDelay. Death FX
	/// spawns in both cases.
	/// </summary>
	private void PlayDeath(bool a_vanish)
	{
		float objReclaimLifeTimeBeforeDelay = 1.0f;
		if (a_vanish)
		{
			gameObject.SetActive(false);
		}
		else
		{
			PlayDeathAnimation();
			PlayDeathSound();
			objReclaimLifeTimeBeforeDelay = m_enemyObjectPoolReclaimDelay;
		}
		PlayDeathFX(a_vanish);
		Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.ReturnObjectDelayed(gameObject, objReclaimLifeTimeBeforeDelay);
	}

	private void PlayGetHit()
	{
		if (!m_isFrozen)
		{
			PlayHitAnimation();
		}
	}

	private void PlayAttack()
	{
		PlayAttackAnimation();
		PlayAttackSound();
	}

#endregion

#region Animation Actions

	private void PlaySpawnAnimation()
	{
		if (anim != null)
		{
			anim.SetTrigger(ANIM_SPAWN);
		}
	}

	private void PlayRandomRespawnAnimation()
	{
		if (anim != null)
		{
			float MIN = 1;
			float MAX = 3;
			// The float overload of Range includes both ends, so the animator gets a value from 1
			// to 4.
			float rand = UnityEngine.Random.Range(MIN,MAX+1);
			anim.SetFloat( ANIM_RESPAWN_RAND, rand );
			anim.SetTrigger(ANIM_RESPAWN_TRIGGER);
		}
	}

	private void PlayDeathAnimation()
	{
		if (anim != null)
		{
			anim.SetTrigger(ANIM_DEATH);
		}
	}

	private void PlayAttackAnimation()
	{
		if (anim != null)
		{
			anim.SetTrigger(ANIM_ATTACK);
		}
	}

	private void PlayHitAnimation()
	{
		if (anim != null)
		{
			// Select new random animation
			int random = 0;
			// Makes up to MAX - 1 draws from HIT1 up to, but not including, MAX, stopping at the
			// first that differs from the last hit. If every draw repeats it, the last draw is
			// used anyway.
			for (var i=0;i<(int)EncounterAsset.Mob.GetHitOption.MAX - 1;++i)
			{
				random = UnityEngine.Random.Range((int)EncounterAsset.Mob.GetHitOption.HIT1,(int)EncounterAsset.Mob.GetHitOption.MAX);
				if (random != m_lastHitAnim)
				{
					break;
				}
			}

			string hitAnim = ANIM_GETHIT_O1;
			switch(random)
			{
				case (int)EncounterAsset.Mob.GetHitOption.HIT1: hitAnim = ANIM_GETHIT_O1; break;
				case (int)EncounterAsset.Mob.GetHitOption.HIT2: hitAnim = ANIM_GETHIT_O2; break;
				case (int)EncounterAsset.Mob.GetHitOption.HIT3: hitAnim = ANIM_GETHIT_O3; break;
				// An unsupported value is logged, and the trigger stays GetHit_01.
				default: Logger.LogError(SUBSYSTEM, string.Format("HitAnimation random[{0}] is not a supported value", random)); break;
			}

			if( TimeDevourer )
			{
				Game.PlaySoundByName("TimeDevourer_GetHit", 1681590047);
			}
			anim.SetTrigger(hitAnim);
			m_lastHitAnim = random;
		}
	}
#endregion

	/// <summary>
	/// A missing spawn group is logged with ToString, while PlayDeathSound skips a missing group
	/// silently.
	/// </summary>
	private void PlaySpawnSound()
	{
		SpecificSoundGroup soundGroup = !Boss ? m_soundSpawn : m_soundSpawnBoss;
		if (soundGroup == null || string.IsNullOrEmpty(soundGroup.GroupName))
		{
			Logger.LogError(SUBSYSTEM, string.Format("PlaySpawnSound has no valid sound. SoundGroup. {0}", ToString()));
			return;
		}
		soundGroup.Play();
	}

	private void PlayDeathSound()
	{
		SpecificSoundGroup soundGroup = !Boss ? m_soundDeath : m_soundDeathBoss;
		if (soundGroup == null || string.IsNullOrEmpty(soundGroup.GroupName))
		{
			return;
		}
		soundGroup.Play();
	}

	private void PlayAttackSound()
	{
		// OnAttack plays this same boss attack group for every enemy.
		m_soundAttackBoss.Play();
	}

	/// <summary>
	/// Time Devourer gets no death FX. Otherwise the effect is chosen in order vanish, boss,
	/// golden, normal; boss and normal deaths also play their sound. The pooled effect is parented
	/// to the combat planet and returned after its configured lifetime.
	/// </summary>
	private void PlayDeathFX(bool a_vanish)
	{
		if( TimeDevourer ) 
		{
			return;
		}
		else if (!Platform.Utility.MonoSingleton<GameClient>.HasInstance && Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants != null)
		{
			return;
		}

		Transform parent = Game.instance.Combat.Planet.transform;
		Vector3 pos = RootTrans.position;
		GameObject deathFX;

		float lifeTime;
		if (a_vanish)
		{
			deathFX = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.EnemyVanishFX;
			lifeTime = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_fEnemyVanishLifetime;
		}
		else if (Boss)
		{
			deathFX = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.BossEnemyDeathFX;
			lifeTime = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_bossEnemyDeathLifetime;
			Game.PlaySoundByName(BOSS_DEATH_SFX, GENERIC_GETHIT_SFX_ID);
		}
		else if (Golden)
		{
			deathFX = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.GoldenEnemyDeathFX;
			lifeTime = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_goldenEnemyDeathLifetime;
		}
		else
		{
			deathFX = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.NormalEnemyDeathFX;
			lifeTime = Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.m_normalEnemyDeathLifetime;
			Game.PlaySoundByName(ENEMY_DEATH_SFX, GENERIC_GETHIT_SFX_ID);
		}

		GameObject obj = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(deathFX, parent, pos);
		if(obj == null)
		{
			return;
		}

		new TimedReturnObject(obj, lifeTime);
	}

	/// <summary>
	/// Used in error logs to identify the enemy and its flags.
	/// </summary>
	public override string ToString()
	{
		return string.Format(
			"EnemyVisual - " +
			"Name[{0}] " +
			"IsBoss[{1}] " +
			"Silver[{2}] " +
			"Golden[{3}] " +
			"Timescar[{4}] "+
			"TimeDev[{5}]",
			name,
			Boss,
			Silver,
			Golden,
			Timescar,
			TimeDevourer
			);
	}
}
