/*
 * Fills a shop panel with an item's icon, its name and the level of its first weight entry after
 * sorting, then activates the panel; Hide only deactivates it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Item panel for expanded shop category.
/// </summary>
public class ItemPanel : MonoBehaviour
{
	//------------------------------------------
	// Public variables

	[SerializeField]
	protected Image	m_itemIcon	= null;
	[SerializeField]
	protected Text	m_itemName	= null;
	[SerializeField]
	protected Text	m_levelName	= null;

	//------------------------------------------
	// Public functions

	public void Show( ItemAsset a_item )
	{
		// A null item leaves the panel's contents and visibility as they were.
		if ( a_item == null )
		{
			return;
		}

		if ( m_itemIcon != null )
		{
			SpriteDisplayData spriteDisplayData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset< SpriteDisplayData >( a_item.IconTID );
			if ( spriteDisplayData != null )
			{
				m_itemIcon.sprite = spriteDisplayData.UISprite;
			}
		}

		if ( m_itemName != null )
		{
			m_itemName.text = a_item.Name;
		}

		if ( m_levelName != null )
		{
			// The level text changes only when weights exist; otherwise the earlier text stays.
			// SortWeights runs first so that index 0 comes from the sorted order, and its Level
			// fills the Amount argument of the Global/LevelAmountSimple string.
			if ( a_item.LevelWeights.Count > 0 )
			{
				a_item.SortWeights();

				L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
				madlibBlock.AddArg( "Amount", a_item.LevelWeights[ 0 ].Level );

				m_levelName.text = Singleton< StringTable >.Instance().GetStringWithFormat( new STKey( "Global", "LevelAmountSimple" ), madlibBlock );
			}
		}

		gameObject.SetActive( true );
	}

	public void Hide()
	{
		gameObject.SetActive( false );
	}
}
