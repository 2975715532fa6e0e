/*
 * Shows one inventory item in a list: its icon, name, flavour text, owned quantity and experience
 * value. Initialize stores the item and the add callback, registers the entry's GameObject as a
 * cull node with the parent, and fills in the display; Refresh fills it in again once an item is
 * set. Clicking the entry opens an expanding popup for the item. The add button passes the item,
 * its sprite and the icon's world position to the stored callback, but only while the player owns
 * at least one. SetToggleDisplay switches the button label between add-one and add-all text.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
// CauldronItemView
//-----------------------------------------------------------------------------
public class CauldronItemView : MonoBehaviour
{
  #region Serialized Members
  [SerializeField]
  protected UnityEngine.UI.Image      m_itemIcon;

  [SerializeField]
  protected UnityEngine.UI.Text      m_itemQuantityText;

  [SerializeField]
  protected UnityEngine.UI.Text      m_itemNameText;

  [SerializeField]
  protected UnityEngine.UI.Text      m_itemDescriptionText;

  [SerializeField]
  protected LocalizedText         m_expText;

  [SerializeField]
  protected UnityEngine.UI.Button    m_addItemButton;

  [SerializeField]
  protected UnityEngine.UI.Text      m_addItemText;

  [SerializeField]
  protected GameObject            m_defaultItemCount;

  [SerializeField]
  protected LocalizationText      m_addOneText;

  [SerializeField]
  protected LocalizationText      m_addAllText;

  [SerializeField]
  protected GameObject            m_cauldronItemCount;
 #endregion  // Serialized Members

  /// <summary>
  /// Madlib key under which the item's experience value is inserted into m_expText.
  /// </summary>
  public const string EXP_MADLIB_ARG = "EXP_AMOUNT";
  // this gets called when the add item button is clicked
  // we'll use it to tell the cauldron to give the item experience
  public delegate void AddItemWithCountDelegate( ItemAsset a_itemAsset, Sprite a_itemImage, Vector3 a_startPos );

  private ExpandingPopup m_popup;
  /// <summary>
  /// Set by Initialize; AddItemClickedHandler does nothing if it is null.
  /// </summary>
  private AddItemWithCountDelegate m_addItemCallback;
  private ItemAsset m_itemAsset;
  /// <summary>
  /// Chooses which label the add button shows. SetToggleDisplay sets it, and every
  /// SetItemInformation applies it again.
  /// </summary>
  private bool m_addAll;

 #region Properties
  public ItemAsset Item
  {
    get { return m_itemAsset; }
  }
#endregion  // Properties

  //---------------------------------------------------------------------------
  // Initialize
  //---------------------------------------------------------------------------
  public void Initialize( AddItemWithCountDelegate a_addItemCallback, CullToRect a_parent, ItemAsset a_item )
  {
    m_addItemCallback = a_addItemCallback;
    m_itemAsset = a_item;

    // Wraps this entry's GameObject in a cull node and sets its cull state to true before adding
    // it to the parent, then fills in the display.
    ObjectCullNodeData cullNodeData = new ObjectCullNodeData( gameObject );
    cullNodeData.SetCullState( true );
    a_parent.AddCullNode( cullNodeData );

    SetItemInformation();
  }

  public void Refresh()
  {
    // Nothing is redrawn until Initialize has set an item.
    if( m_itemAsset )
    {
      SetItemInformation();
    }
  }

  //---------------------------------------------------------------------------
  // OnClick
  //---------------------------------------------------------------------------
  public void OnClick()
  {
    // Each click creates a new popup under the feast hall screen; it is only filled and shown when
    // both the popup and the item exist.
    m_popup = ExpandingPopup.Create( FeastHallScreen.Instance.gameObject.transform );
    if( m_popup != null && m_itemAsset != null )
    {
      m_popup.Item = m_itemAsset;
      m_popup.Show( true );
    }
  }

  //---------------------------------------------------------------------------
  // AddItemClickedHandler
  //---------------------------------------------------------------------------
  public void AddItemClickedHandler()
  {
    // Reads the quantity fresh from the inventory. With none owned, the click does nothing, so the
    // callback is never asked to add an item the player lacks.
    int qty = InventoryManager.GetQuantity( m_itemAsset.TID );
    if( qty <= 0 )
    {
      return;
    }

    Sprite image = null;
    Vector3 startPos = Vector3.zero;
    // Without an icon, the callback gets a null sprite and a start position of zero.
    if( m_itemIcon != null )
    {
      image = m_itemIcon.sprite;
      startPos = m_itemIcon.transform.position;
    }
    
    if( m_addItemCallback != null )
    {
      m_addItemCallback.Invoke( m_itemAsset, image, startPos );
    }
  }

  //---------------------------------------------------------------------------
  // SetToggleDisplay
  //---------------------------------------------------------------------------
  public void SetToggleDisplay( bool a_all )
  {
    m_addAll = a_all;
    m_addItemText.text = ( m_addAll ) ? m_addAllText.Text : m_addOneText.Text;
  }

  //---------------------------------------------------------------------------
  // SetItemInformation
  //---------------------------------------------------------------------------
  private void SetItemInformation()
  {
    if( m_itemAsset )
    {
      m_itemQuantityText.text = InventoryManager.GetQuantity( m_itemAsset.TID ).ToString();
      // Sets the experience madlib before the rest of the display, so the localized text can show
      // the item's experience amount.
      m_expText.m_madLibs.AddArg( EXP_MADLIB_ARG, m_itemAsset.Experience );
      if( m_itemIcon )
      {
        SpriteDisplayData spriteDisplayData = AssetCacher.Instance.CacheAsset<SpriteDisplayData>( m_itemAsset.IconTID, 1, AssetCacher.FlushMethod.Remove );
        if( spriteDisplayData != null )
        {
          m_itemIcon.sprite = spriteDisplayData.UISprite;
        }        
      }

      if( m_itemQuantityText )
      {
        m_itemQuantityText.text = InventoryManager.GetQuantity( m_itemAsset.TID ).ToString();
      }

      if( m_itemNameText )
      {
        m_itemNameText.text = m_itemAsset.Name;
      }

      if( m_itemDescriptionText )
      {
        m_itemDescriptionText.text = m_itemAsset.FlavorText;
      }

      // toggle between normal item object and cauldron item object
      m_defaultItemCount.SetActive( !m_itemAsset.IsCauldronItem );
      // Cauldron items show the cauldron count object and hide the default one; other items get
      // the reverse.
      m_cauldronItemCount.SetActive( m_itemAsset.IsCauldronItem );
      m_addItemText.text = ( m_addAll ) ? m_addAllText.Text : m_addOneText.Text;
    }
  }

}
