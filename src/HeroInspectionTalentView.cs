using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

/// <summary>
/// One talent row; purchased talents show their plain name, others show a name formatted with their
/// unlock level.
/// </summary>
public class HeroInspectionTalentView : HeroInspectionPanelView
{
    [SerializeField] protected LocalizationText m_unlockText = null;

    public void DisplayTalent(HeroTalentInstance a_talent)
    {
        // Re-enabled on every display because rows are reused across heroes.
        gameObject.SetActive(true);

        //load up icon
        SpriteDisplayData sprite = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(a_talent.TalentAsset.TalentIconTID);
        // If the icon asset cannot be found, the row keeps whatever sprite it showed before.
        if (sprite != null)
        {
            m_icon.sprite = sprite.UISprite;
        }

        //if purchased,  Name, description,  background white, icon original colors
        if (a_talent.IsPurchased)
        {
            m_background.color = Color.white;
            m_name.text = a_talent.TalentAsset.TalentName.Text;
            m_description.text = a_talent.TalentAsset.GetTalentDescription();
            m_icon.material = m_activeMaterial;
        }
        //if not  Name - from level unlock, description purpose, background grey, icon palid
        else
        {
            //set up icon  greyed out
            m_background.color = Color.gray;
            m_icon.material = m_inactiveMaterial;

            //set up description and unlock level
            L10N.MadlibBlock madBlock = new L10N.MadlibBlock();
            madBlock.AddArg<string>("Talent", a_talent.TalentAsset.TalentName.Text);
            madBlock.AddArg<int>("Level", a_talent.TalentAsset.Level);
            m_name.text = m_unlockText.GetStringWithFormat(madBlock);
            m_description.text = a_talent.TalentAsset.GetTalentDescription();
        }
    }
}
