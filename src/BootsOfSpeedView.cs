using UnityEngine;


/// <summary> Boots of speed upgrade info in the settings menu. </summary>
public class BootsOfSpeedView : MonoBehaviour
{
  //--------------------------------------------------------------- Serialized
  /// <summary> Content to turn on/off based on having the Boots of Speed upgrade </summary>
  [SerializeField]
  [Tooltip("Content to turn on/off based on having the Boots of Speed upgrade")]
  private RectTransform m_content = null;
  /// <summary> Image to set based on the level of the upgrade </summary>
  [SerializeField]
  [Tooltip("Image to set based on the level of the upgrade")]
  private UnityEngine.UI.Image m_bootsIcon = null;
  /// <summary> Tooltip to modify/set based on the level of the upgrade </summary>
  [SerializeField]
  [Tooltip("Tooltip to modify/set based on the level of the upgrade")]
  private TooltipControl m_toolTipControl = null;


  //---------------------------------------------------------- Unity Methods
  //------------------------------------------------------------------- Start
  void Start()
  {
    // The null checks let the view still refresh when the stat is missing, though it then shows no
    // live updates.
    if( GlobalStats.PremiumBootsOfSpeedLevel != null &&
        GlobalStats.PremiumBootsOfSpeedLevel.Stat != null )
    {
      GlobalStats.PremiumBootsOfSpeedLevel.Stat.OnStatValueChangedEvent +=
        HandleStatChanged;
    }
    // Refresh runs after subscribing, so a value change after Start is picked up by the handler.
    Refresh();
  }

  //----------------------------------------------------------------- Destroy
  void OnDestroy()
  {
    // Unsubscribe with the same guards as Start so a destroyed view is never called back by the
    // stat.
    if( GlobalStats.PremiumBootsOfSpeedLevel != null &&
        GlobalStats.PremiumBootsOfSpeedLevel.Stat != null )
    {
      GlobalStats.PremiumBootsOfSpeedLevel.Stat.OnStatValueChangedEvent -=
        HandleStatChanged;
    }
  }


  //---------------------------------------------------------- Private Methods
  //------------------------------------------------------------------ Refresh
  private void Refresh()
  {
    PremiumUpgradesSettings.BootsOfSpeedLevel lvl =
      Singleton<PremiumUpgrades>.Instance().GetBootsOfSpeedLevel(
        GlobalStats.PremiumBootsOfSpeedLevel.Value );

    // No matching level means the upgrade is not owned, so the whole content is hidden.
    if( lvl == null )
    {
      UIUtils.SetActive( m_content, false );
      return;
    }

    UIUtils.SetActive( m_content, true );


    if( m_bootsIcon != null )
    {
      SpriteDisplayData image_data =
        AssetCacher.Instance.CacheAsset<SpriteDisplayData>
        (
        lvl.IconTID,
        1,
        AssetCacher.FlushMethod.Remove
        );

      if( image_data != null )
      {
        m_bootsIcon.sprite = image_data.UISprite;
      }
    }

    if( m_toolTipControl != null )
    {
      // The reduction is a fraction, so 0.25 becomes 25 and "F0" prints it with no decimals.
      double percent = lvl.HeroQuestReductionPercent * 100.0d;
      m_toolTipControl.ToolTipInfo.SetDescription( lvl.Description );
      m_toolTipControl.ToolTipInfo.Madlibs.AddArg<string>
        (
        "AMOUNT",
        percent.ToString( "F0" )
        );
    }
  }


  //---------------------------------------------------------- Public Methods
  //--------------------------------------------------------------- SetEnabled
  public void SetEnabled( bool a_enabled )
  {
    // Refresh runs even when disabling, so the content state matches the stat the next time it is
    // shown.
    UIUtils.SetActive( gameObject, a_enabled );
    Refresh();
  }


  //------------------------------------------------------ Delegate Functions
  private void HandleStatChanged( long a_previousValue, long a_newValue )
  {
    Refresh();
  }
}
