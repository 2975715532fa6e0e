/*
 * Template data for a tappable weak spot: template IDs of its UI prefab and of the projectile,
 * impact and tap effects, spawn time bounds, effect speed and lifespans, and one-shot sound groups
 * for impact, appearance, fading and clicks. Every value is set in the inspector and exposed
 * through read-only properties; nothing here spawns or plays anything.
 */
using UnityEngine;

public class WeakSpotData : TemplateObject
{
	/// <summary>
	/// Template IDs are stored as plain ints; the TemplateIDField attribute names the asset type
	/// each refers to, along with a label and description.
	/// </summary>
	[SerializeField, TemplateIDField(typeof(WeakSpotUI), "WeakSpotUI", "WeakSpotUI prefab for this weakspot")]
	protected int m_weakSpotUITID;

	/// <summary>
	/// The min and max spawn times are two independent inspector values, and nothing here checks
	/// that the min is not larger than the max.
	/// </summary>
	[SerializeField]
	private float m_spawnMinTime ;

	[SerializeField]
	private float m_spawnMaxTime ;

	[SerializeField,TemplateIDField(typeof( GameObject ), "Projectile FX", "Projectile prefab to spawn when the weak spot is tapped")]
	protected int m_projectileFX;

	/// <summary>
	/// Initializers such as 50 here and 1 for the lifespans are the values new instances start with
	/// until the inspector sets others.
	/// </summary>
	[SerializeField, Tooltip("Speed of the projectile FX.")]
	protected float m_projectileSpeed = 50;

	[SerializeField,TemplateIDField( typeof( GameObject ), "Impact FX", "Prefab to spawn when the weak spot projectile hits")]
	protected int m_impactFX;

	[SerializeField, Tooltip("Lifespan of the impact FX.")]
	protected float m_impactFXLifespan = 1;

	[SerializeField, TemplateIDField(typeof( GameObject ), "Tap FX", "Prefab to spawn when the weak spot is tapped")]
	protected int m_tapFX;

	[SerializeField, Tooltip("Lifespan of the tap FX.")]
	protected float m_tapFXLifespan = 1;

	[SerializeField, Tooltip("One shot sound to play on impact")]
	private SpecificSoundGroup m_impactSound;

	public int WeakSpotUITID { get { return m_weakSpotUITID; } }
	public float SpawnMinTime { get { return m_spawnMinTime; } }
	public float SpawnMaxTime { get { return m_spawnMaxTime; } }
	public int ProjectileFX { get { return m_projectileFX; } }
	public float ProjectileSpeed { get { return m_projectileSpeed; } }
	public int ImpactFX { get { return m_impactFX; } }
	public float ImpactFXLifeSpan { get { return m_impactFXLifespan; } }
	public int TapFX { get { return m_tapFX; } }
	public float TapFXLifespan { get { return m_tapFXLifespan; } }

	public SpecificSoundGroup ImpactSound { get { return m_impactSound; } }

	[SerializeField, Tooltip("One shot sound to play when weak spot appears")]
	private SpecificSoundGroup m_weakSpotAppearSound;

	[SerializeField, Tooltip("One shot sound to play when weak spot starts fading")]
	private SpecificSoundGroup m_weakSpotFadeSound;

	[SerializeField, Tooltip("One shot sound to play when weak spot is clicked")]
	private SpecificSoundGroup m_weakSpotClickSound;

	public SpecificSoundGroup WeakSpotAppearSound { get { return m_weakSpotAppearSound; } }

	public SpecificSoundGroup WeakSpotFadeSound { get { return m_weakSpotFadeSound; } }

	public SpecificSoundGroup WeakSpotClickSound { get { return m_weakSpotClickSound; } }
}
