/*
 * Serialized data for one hero talent: a localized name and description, an icon id, a level and
 * the clicker effect it applies. GetTalentDescription fills the description's placeholders from
 * the effect's display info, and it is the only way the description text leaves the class.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroTalentAsset : TemplateObject
{
    [SerializeField]
    private LocalizationText m_talentName;

    [SerializeField]
    private LocalizationText m_talentDescription;

    [SerializeField]
    private int m_talentIconTID;

    [SerializeField]
    private int m_level;

    [SerializeField]
    private ClickerEffects.ClickerEffect m_effect = new ClickerEffects.ClickerEffect();

    // ------------------------
    // Methods
    // ------------------------

    public LocalizationText TalentName
    {
        get { return m_talentName; }
    }

    private LocalizationText TalentDescription
    {
        get { return m_talentDescription; }
    }

    public int TalentIconTID
    {
        get { return m_talentIconTID; }
    }

    public int Level
    {
        get { return m_level; }
    }

    public ClickerEffects.ClickerEffect Effect
    {
        get { return m_effect; }
    }

    public string GetTalentDescription()
    {
        L10N.MadlibBlock block = new L10N.MadlibBlock();
        List<Platform.DisplayInfo> list = new List<Platform.DisplayInfo>();
        // Display info is gathered for a new EventParticipant with no data added. Only entries
        // that are MadlibDisplayInfo add values to the block; other kinds are skipped.
        m_effect.m_effectResults.GetDisplayInfo(new EventParticipant(), ref list);
        foreach (Platform.DisplayInfo displayInfo in list)
        {
            MadlibDisplayInfo container = displayInfo as MadlibDisplayInfo;
            if (container != null)
            {
                container.AddToBlock(ref block);
            }
        }
        return TalentDescription.GetStringWithFormat(block);
    }
}
