/*
 * Holds the data for one leaderboard tier as an asset: localized name, color, icon and a star
 * range from m_min to m_max. The attributes declare MINSTARS and MAXSTARS as the arguments of the
 * star display text. GetStarDisplayText formats that localized text with the caller's madlib
 * values.
 */
using UnityEngine;

[System.Serializable]
public class LeaderBoardTier : ScriptableObject
{
    [SerializeField] protected LocalizationText m_tierName;
    [SerializeField] protected Color m_tierColor;
    [SerializeField] protected int m_min;
    [SerializeField] protected int m_max;
    [SerializeField] protected Sprite m_image;

    [Tooltip("Display String for showing star range"), LocalizedTextArgument("MINSTARS", true, true)]
    [LocalizedTextArgument("MAXSTARS", false, true)]
    [SerializeField] 
    protected LocalizationText m_starDisplayText;

    public string TierName
    {
        get { return m_tierName.Text; }
    }

    public Color TierColor
    {
        get { return m_tierColor; }
    }

    public int MinStars
    {
        get { return m_min; }
    }

    public int MaxStars
    {
        get { return m_max; }
    }

    public Sprite Icon
    {
        get { return m_image; }
    }

    public string GetStarDisplayText(L10N.MadlibBlock a_madlibs)
    {
        return m_starDisplayText.GetStringWithFormat(a_madlibs);
    }
}
