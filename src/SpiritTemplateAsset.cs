/*
 * Wraps a spirit's editor data with a live talent copy and a stats table. Initialize clones the
 * talent template into a SpiritPool object under the game object and stores the stats container.
 * Until it runs, Level is -1, descriptions fall back to unformatted text and the cost methods
 * return zero. Costs are read from formula stats by briefly setting an input stat in the table,
 * reading the result, and setting the input back to 0.
 */
using UnityEngine;
using Platform.Logging;
using Platform;
using System.Xml.Serialization;
using Logger = Platform.Logging.Logger;

public class SpiritTemplateAsset : TemplateObject
{
	public enum SpiritType : int
	{
		Damage = 0,
		Gold,
		Greed,
		IdlePlay,
		Items,
		Rebirth,
	}

	public const string SUBSYSTEM = "SpiritTemplate";

	[SerializeField]
	protected string m_debugName;
	[SerializeField]
	protected LocalizationText m_lName;
	[SerializeField]
	protected LocalizationText m_lDescription;
	[SerializeField]
	protected LocalizationText m_lFullDescription;
	[SerializeField]
	protected LocalizationText m_NextLvlBenefitDescription;
	[Tooltip( "Generic description without any use of the level of the Spirit" )]
    [SerializeField]
    protected LocalizationText m_genericDescription;
	[SerializeField]
	protected SpiritTalentTemplate m_talent;
	[SerializeField]
	protected Sprite m_icon;
	[SerializeField]
	protected Sprite m_fullIcon;
	[SerializeField]
	protected int m_selectionWeight;
	[SerializeField]
	protected int m_levelCap;
	[SerializeField]
	protected StatsContainer m_statsOverrides;

	[SerializeField]
	protected SpiritType m_spiritType;

	public string DebugName { get { return m_debugName; } }
	public string Name { get { return m_lName.Text; } }
	public LocalizationText GenericDescription { get { return m_genericDescription; } }
	/// <summary>
	/// Returns the copy made by Initialize, not the m_talent template, so it is null until
	/// Initialize succeeds.
	/// </summary>
	public SpiritTalentTemplate Talent { get { return m_talentInstance; } }

	public Sprite Icon { get { return m_icon; } }
	public Sprite FullIcon { get { return m_fullIcon; } }
	public int SelectionWeight { get { return m_selectionWeight; } }
	public int LevelCap { get { return m_levelCap; } }
	public StatsContainer StatsOverrides { get { return m_statsOverrides; } }

	public SpiritType Type { get { return m_spiritType; } }
	public uint UID { get { return this.UTID; ; } }

	[XmlIgnore]
	public string Description
	{
		get
		{
			if ( m_talentInstance == null )
			{
				return m_lDescription.Text;
			}

			L10N.MadlibBlock bindingBlock = new L10N.MadlibBlock();
			// Description binds the talent's next-level value, while FullDescription binds its
			// current value, both as the "Value" argument.
			bindingBlock.AddArg( "Value", m_talentInstance.GetNextLevelDescriptionValue() );
			return m_lDescription.GetStringWithFormat( bindingBlock );
		}
	}

	[XmlIgnore]
	public string FullDescription
	{
		get {

			if ( m_talentInstance == null )
			{
				return m_lFullDescription.Text;
			}

			L10N.MadlibBlock bindingBlock = new L10N.MadlibBlock();
			bindingBlock.AddArg( "Value", m_talentInstance.GetDescriptionValue() );
			return m_lFullDescription.GetStringWithFormat( bindingBlock );
		}
	}

	[XmlIgnore]
	public string NextLevelBenefitDescription
	{
		get
		{
			L10N.MadlibBlock bindingBlock = new L10N.MadlibBlock();
			bindingBlock.AddArg( "Value", m_talentInstance.GetNextLevelDescriptionValue() );
			return m_NextLvlBenefitDescription.GetStringWithFormat( bindingBlock );
		}
	}

	[XmlIgnore]
	public int Level
	{
		get
		{
			return ( Talent != null) ? Talent.Level : -1;
		}

		set
		{
			if ( Talent != null )
			{
				Talent.Level = value;
			}
		}
	}

	[XmlIgnore]
	public bool IsAtLevelCap
	{	
		get
		{
			// A cap of zero or below means uncapped; with a cap of 5, levels 5 and up count as
			// capped.
			return LevelCap > 0 && Level >= LevelCap;
		}
	}

	private SpiritTalentTemplate m_talentInstance = null;
	private StatsContainer m_stats = null;

	public void Initialize( StatsContainer a_stats )
	{
		if ( m_talent == null )
		{
			Logger.LogError( SUBSYSTEM, "Initialize - Spirit does not have a talent! - " + this.ToString() );
			return;
		}

		// Re-initializing destroys the previous talent copy first, so only one copy per spirit
		// stays in the pool.
		if ( m_talentInstance != null )
		{
			UnityEngine.Object.Destroy( m_talentInstance.gameObject );
			m_talentInstance = null;
		}

		m_talentInstance = UnityEngine.Object.Instantiate<SpiritTalentTemplate>( m_talent );
		if ( m_talentInstance == null )
		{
			Logger.LogError( SUBSYSTEM, "Initialize - Talent could not be created! - [" + m_talent + "] - " + this.ToString() );
			return;
		}

		// m_stats is set only once a talent copy exists, so a failed Initialize leaves the cost
		// methods returning zero.
		m_stats = a_stats;
		// The SpiritPool child is created on first use and then reused by later Initialize calls.
		Transform spiritPool = Game.instance.gameObject.transform.FindChild( "SpiritPool" );
		if ( spiritPool == null )
		{
			GameObject go = new GameObject();
			go.name = "SpiritPool";
			go.transform.parent = Game.instance.gameObject.transform;
			spiritPool = go.transform;
		}
		m_talentInstance.transform.parent = spiritPool;
		m_talentInstance.gameObject.SetActive( true );
	}

	public bool IsValidLevel( int a_level )
	{
		if ( a_level < 0 )
		{
			return false;
		}

		// A level equal to the cap is valid: with a cap of 5, 5 passes and 6 fails. A cap of zero
		// or below allows any non-negative level.
		if ( LevelCap > 0 && LevelCap < a_level )
		{
			return false;
		}

		return true;
	}

	// WARNING: Altering this formula will not change the visual cost of a spirit. To alter the cost, be sure to alter the GridTemplate on the Grid object in SpiritDetailsUIPresenter
	public BigInteger GetSummonCost( int a_numPurchasedSpirits = -1 )
	{
		BigInteger cost = BigInteger.CreateWithValueZero;

		if ( Game.instance == null || Game.instance.SpiritProgression == null || m_stats == null || m_stats.Table == null )
		{
			Logger.LogStatus( SUBSYSTEM, "GetSummonCost - no spirit progression returning 0" );
			return cost;
		}

		// A negative count means using the current number of purchased spirits.
		if ( a_numPurchasedSpirits < 0 )
		{
			a_numPurchasedSpirits = Game.instance.SpiritProgression.GetNumberOfPurchasedSpirits();
		}

		// NumSpirits is an input to the SpiritCost formula; it is set, the cost is read, and then
		// it is set back to 0 in the shared table.
		m_stats.Table.GetStat<long>( "NumSpirits" ).Set( a_numPurchasedSpirits );
		cost = m_stats.Table.GetStat<BigInteger>( "SpiritCost" ).Value;
		m_stats.Table.GetStat<long>( "NumSpirits" ).Set( 0 );

		Logger.LogStatus( SUBSYSTEM, "GetSummonCost - end " + cost.ToString() );

		return cost;
	}

	public BigInteger GetLevelUpCost( int a_targetLevel, int a_startingLevel = -1 )
	{
		BigInteger cost = BigInteger.CreateWithValueZero;

		if ( a_startingLevel < 0 )
		{
			// A negative starting level means starting from the current Level.
			a_startingLevel = this.Level;
		}

		if ( a_targetLevel <= a_startingLevel || m_stats == null || m_stats.Table == null )
		{
			return cost;
		}
		
		// Sums the cost of each level above the start up to the target: going from 2 to 4 adds
		// SpiritLevelCost at levels 3 and 4.
		for ( int index = ( a_startingLevel + 1 ); index <= a_targetLevel; ++index )
		{
			m_stats.Table.GetStat<long>( "SpiritLevel" ).Set( index );
			cost += m_stats.Table.GetStat<BigInteger>( "SpiritLevelCost" ).Value;
		}

		m_stats.Table.GetStat<long>( "SpiritLevel" ).Set( 0 );
		return cost;
	}
    
	public override string ToString()
	{
		return string.Format( $"Spirit - Name[{m_debugName}] Level[{this.Level}] LevelCap[{this.LevelCap}] ID[{this.UID}]" );
	}
}
