/*
 * Shows a Feast Hall upgrade banner at full opacity, holds it for a set time, then fades it out.
 * Show sets the rank and upgrade-part text, puts the sprite in place, and snaps every assigned
 * graphic to opaque. It then activates the object and schedules FadeOut. FadeOut fades the same
 * graphics to transparent and clears the Feast Hall's casting flag. The upgrade view checks that
 * flag before it will start another cast.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

#pragma warning disable 0618 //This disables all warnings of deprecated functions

/// <summary>
/// Controls the Feast Hall Upgrade Banner that appears after an upgrade spell ends in the Feast Hall
/// </summary>
public class FeastHallUpgradeBanner : MonoBehaviour 
{

    //Inspector Variables - Backround
    [SerializeField] protected UnityEngine.UI.Image m_backroundImage = null;

    //Inspector Variables - Banner Object Fade Out
    [SerializeField] protected UnityEngine.UI.Image m_image = null;
    [SerializeField] protected LocalizedText m_rankText = null;
    [SerializeField] protected LocalizedText m_upgradeText = null;
    /// <summary>
    /// Duration in seconds of the fade to transparent that FadeOut starts.
    /// </summary>
    [SerializeField] protected float m_fadeOutSeconds;

    //Inspector Variables - Duration Values
    [SerializeField] protected float m_stayVisibleSeconds;

    //Inspector Variables - Part Names
    [SerializeField] protected LocalizationText m_tableText = null;
    /// <summary>
    /// The five part-name fields are read only by the switch in Show, one per listed upgrade type.
    /// </summary>
    [SerializeField] protected LocalizationText m_chairText = null;
    [SerializeField] protected LocalizationText m_cauldronText = null;
    [SerializeField] protected LocalizationText m_hallText = null;
    [SerializeField] protected LocalizationText m_decorText = null;



    /// <summary>
    /// Shows the banner for a period of time.
    /// </summary>
    public void Show(Sprite a_sprite, int a_level, FHUpgradeActionType a_upgradeType)
    {
        if (m_rankText != null)
        {
            // Level and MaxSubRank are substituted into the rank text's template before
            // RefreshText rebuilds the displayed string.
            m_rankText.m_madLibs.AddArg("Level", a_level);
            m_rankText.m_madLibs.AddArg("MaxSubRank", 4);
            m_rankText.RefreshText();
        }

        if (m_upgradeText != null)
        {
            // Any unlisted type falls through with an empty part name.
            string partName = string.Empty;
            switch (a_upgradeType)
            {
                case FHUpgradeActionType.UPGRADE_TABLE:
                    partName = m_tableText.Text;
                    break;
                case FHUpgradeActionType.UPGRADE_CHAIRS:
                    partName = m_chairText.Text;
                    break;
                case FHUpgradeActionType.UPGRADE_CAULDRON:
                    partName = m_cauldronText.Text;
                    break;
                case FHUpgradeActionType.UPGRADE_HALL:
                    partName = m_hallText.Text;
                    break;
                case FHUpgradeActionType.UPGRADE_DECOR:
                    partName = m_decorText.Text;
                    break;
            }

            // The chosen part name fills the Part slot of the upgrade text's template.
            m_upgradeText.m_madLibs.AddArg("Part", partName);
            m_upgradeText.RefreshText();
        }

        if (m_backroundImage != null)
        {
            // A duration of 0 makes the alpha jump straight to 1. This is needed because an
            // earlier FadeOut leaves these graphics at alpha 0.
            m_backroundImage.CrossFadeAlpha(1, 0, false);
        }

        if (m_image != null)
        {
            m_image.sprite = a_sprite;
            m_image.CrossFadeAlpha(1, 0, false);
        }

        if (m_rankText != null)
        {
            m_rankText.CrossFadeAlpha(1, 0, false);
        }

        if (m_upgradeText != null)
        {
            m_upgradeText.CrossFadeAlpha(1, 0, false);
        }
        
        // The object is activated only after every graphic is opaque, so no partly faded frame
        // shows.
        gameObject.SetActive(true);

        // FadeOut runs once m_stayVisibleSeconds have passed. For example, a 3-second stay and a
        // 1-second fade keep the banner up for about 4 seconds.
        GameUtils.AddTimer(FadeOut, "FadeOut", m_stayVisibleSeconds);
    }

    private void FadeOut()
    {
        if (m_backroundImage != null)
        {
            // The third argument, false, means the fade uses scaled game time.
            m_backroundImage.CrossFadeAlpha(0, m_fadeOutSeconds, false);
        }

        if (m_image != null)
        {
            m_image.CrossFadeAlpha(0, m_fadeOutSeconds, false);
        }

        if (m_rankText != null)
        {
            m_rankText.CrossFadeAlpha(0, m_fadeOutSeconds, false);
        }

        if (m_upgradeText != null)
        {
            m_upgradeText.CrossFadeAlpha(0, m_fadeOutSeconds, false);
        }

        // The Unity object's bool conversion is false when the Feast Hall instance is null or
        // destroyed, so the flag is only cleared on a live hall.
        if(FeastHall.m_instance)
        {
            // Clearing the flag here, after the banner has faded, lets the upgrade view's
            // CastButtonPushed accept the next cast.
            FeastHall.m_instance.IsCastingSpell = false;
        }
    }
}
