/*
 * Event payload holding a stat and its stats table. Clone builds a new event and gives it the same
 * m_stat and m_table values.
 */
using UnityEngine;
using Platform;
using ServerShared;

public class AchievementEventData : EventData
{
    #region Interface

    public AchievementEventData()
    {

    }

    public Stat m_stat { get; set;}
    public StatsTable m_table { get; set;}

    public override EventData Clone()
    {
       AchievementEventData eventData = new AchievementEventData();
       eventData.m_stat = m_stat;
       eventData.m_table = m_table;
       return eventData;
    }

    #endregion
}
