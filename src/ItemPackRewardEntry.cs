/*
 * Fills one row of an item pack reward list from either an ItemAsset or a CommonDisplayData, and
 * forwards clicks on that row to listeners. Each SetDisplayData overload stores its own source and
 * clears the other, so after a call only one of RewardItem and DisplayData holds a value. The
 * ItemAsset path picks glow, ray and gradient objects from the item's base type. The
 * CommonDisplayData path sets only the text, the icon and the two gradients. Listeners subscribe
 * to OnItemClickedEvent to learn which entry was clicked.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Entry into the item pack reward list.
/// </summary>
public class ItemPackRewardEntry : MonoBehaviour
{
	//------------------------------------------
	// Constants

	public const string SUBSYSTEM = "ItemPackRewardEntry";

	/// <summary>
	/// The text and icon references are null-checked before use, so a prefab may leave them unset.
	/// </summary>
	[SerializeField]
	protected Text	m_nameText		= null;
	[SerializeField]
	protected Text	m_quantityText	= null;
	[SerializeField]
	protected Image	m_icon			= null;

	/// <summary>
	/// The normal gradient backs ingredients and boosts, and the cauldron gradient backs cauldron
	/// items.
	/// </summary>
	[SerializeField]
	protected Image	m_gradientNormal	= null;
	[SerializeField]
	protected Image	m_gradientCauldron	= null;

	/// <summary>
	/// Tier effects are toggled by item base type in the ItemAsset overload, and the gold and
	/// platinum tiers also get rays.
	/// </summary>
	[SerializeField]
	protected GameObject	m_silverGlowItem		= null;
	[SerializeField]
	protected GameObject	m_silverGlowCauldron	= null;
	[SerializeField]
	protected GameObject	m_goldGlowItem			= null;
	[SerializeField]
	protected GameObject	m_goldGlowCauldron		= null;
	[SerializeField]
	protected GameObject	m_goldRays				= null;

	[SerializeField]
	protected GameObject	m_platinumGlowItem	= null;
	[SerializeField]
	protected GameObject	m_platinumRays		= null;

	/// <summary>
	/// Holds the source of the current display; the last SetDisplayData call sets one of these and
	/// clears the other.
	/// </summary>
	private ItemAsset	m_item			= null;
	private CommonDisplayData m_displayData = null;

	/// <summary>
	/// Raised by OnItemClicked with this entry as its argument.
	/// </summary>
	public System.Action< ItemPackRewardEntry >	OnItemClickedEvent	= null;

	//------------------------------------------
	// Property
	public ItemAsset RewardItem
	{
		get
		{
			return m_item;
		}
	}

	public CommonDisplayData DisplayData
	{
		get
		{
			return m_displayData;
		}
	}

	/// <summary>
	/// a_item must not be null, because its icon id, name and type are read without checks.
	/// </summary>
	public void SetDisplayData( ItemAsset a_item )
	{
		m_item = a_item;
		m_displayData = null;

		if ( m_icon != null )
		{
			// If the cache returns no sprite data, the existing sprite stays in place.
			SpriteDisplayData spriteDisplayData = AssetCacher.Instance.CacheAsset< SpriteDisplayData >( a_item.IconTID );
			if ( spriteDisplayData != null )
			{
				m_icon.sprite = spriteDisplayData.UISprite;
			}
		}

		if ( m_nameText != null )
		{
			m_nameText.text = a_item.LocalizationName.Text;
		}

		if ( m_quantityText != null )
		{
			// Entries filled from an ItemAsset never show a count.
			m_quantityText.text = string.Empty;
		}

		// silver and gold visual setup
		bool showGradientNormal = false;
		bool showGradientCauldron = false;

		bool showSilverNormal = false;
		bool showSilverCauldron = false;

		bool showGoldNormal = false;
		bool showGoldCauldron = false;
		bool showGoldRays = false;

		bool showPlatinumNormal = false;
		bool showPlatinumRays = false;

		// For example, GOLD_CAULDRON turns on the cauldron gold glow, the gold rays and the
		// cauldron gradient. BOOST_GOLD uses the item glow and the normal gradient with the same
		// rays.
		switch ( a_item.ItemBaseType )
		{
			case ItemAsset.ItemType.SILVER_CAULDRON:
				showSilverCauldron = true;		// show glow.
				showGradientCauldron = true;	// show background gradient.
				break;
			case ItemAsset.ItemType.GOLD_CAULDRON:
				showGoldCauldron = true;		// show glow.
				showGoldRays = true;
				showGradientCauldron = true;	// show background gradient.
				break;
			case ItemAsset.ItemType.SILVER_INGREDIENT:
			case ItemAsset.ItemType.BOOST_SILVER:
				showSilverNormal = true;		// show glow.
				showGradientNormal = true;		// show background gradient.
				break;

			case ItemAsset.ItemType.GOLD_INGREDIENT:
			case ItemAsset.ItemType.BOOST_GOLD:
				showGoldNormal = true;			// show glow.
				showGoldRays = true;
				showGradientNormal = true;		// show background gradient.
				break;

			case ItemAsset.ItemType.BOOST_PREMIUM:
				showPlatinumNormal = true;		// show glow.
				showPlatinumRays = true;
				showGradientNormal = true;		// show background gradient.
				break;
		}

		UIUtils.SetActive( m_gradientNormal, showGradientNormal );
		UIUtils.SetActive( m_gradientCauldron, showGradientCauldron );

		UIUtils.SetActive( m_silverGlowItem, showSilverNormal );
		UIUtils.SetActive( m_silverGlowCauldron, showSilverCauldron );

		UIUtils.SetActive( m_goldGlowItem, showGoldNormal );
		UIUtils.SetActive( m_goldGlowCauldron, showGoldCauldron);
		UIUtils.SetActive( m_goldRays, showGoldRays );

		UIUtils.SetActive( m_platinumGlowItem, showPlatinumNormal );
		UIUtils.SetActive( m_platinumRays, showPlatinumRays );
	}

	/// <summary>
	/// a_displayData must not be null. Glow and ray objects are not touched here; only the text,
	/// the icon and the two gradients change.
	/// </summary>
	public void SetDisplayData( CommonDisplayData a_displayData )
	{
		m_item = null;
		m_displayData = a_displayData;

		if( m_icon != null )
		{
			m_icon.sprite = a_displayData.GetIcon();
		}

		// Currency rewards fold the amount into the name and show no separate count and no
		// gradient.
		if( a_displayData.IsCurrency == true )
		{
			if( m_nameText != null )
			{
				// The quantity goes through the game's numeric abbreviator, and the name is
				// appended after a single space.
				string abbreviatedString = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue( a_displayData.Quantity );
				m_nameText.text = abbreviatedString + " " + a_displayData.Name;
			}

			if( m_quantityText != null )
			{
				m_quantityText.text = string.Empty;
			}

			UIUtils.SetActive( m_gradientNormal, false );
			UIUtils.SetActive( m_gradientCauldron, false );
		}
		else
		{
			if( m_nameText != null )
			{
				m_nameText.text = a_displayData.Name;
			}

			if( m_quantityText != null )
			{
				// A count of 1 or less leaves the quantity blank, so a quantity of 3 shows "3" and
				// a quantity of 1 shows nothing.
				if( a_displayData.Quantity > 1 )
				{
					m_quantityText.text = a_displayData.Quantity.ToString();
				}
				else
				{
					m_quantityText.text = string.Empty;
				}
			}

			// Guild rewards hide the normal gradient, and the cauldron gradient is always off on
			// this path.
			UIUtils.SetActive( m_gradientNormal, !a_displayData.IsGuild );
			UIUtils.SetActive( m_gradientCauldron, false );
		}
	}

	public void OnItemClicked()
	{
		// The null check lets the entry be clicked while nothing is subscribed.
		if ( OnItemClickedEvent != null )
		{
			OnItemClickedEvent( this );
		}
	}
}
