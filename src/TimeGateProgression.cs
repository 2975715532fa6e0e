/*
 * Holds the configured list of time gate templates and offers lookup by TID or a random pick. Both
 * lookups return null when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenvaTor;

/// <summary>
/// Parent Template for storing metadata about TimeGateTemplates
/// </summary>
public class TimeGateProgression : TemplateObject
{
    [SerializeField]
    private List<TimeGateTemplate> m_timeGateTemplates;

    public TimeGateTemplate GetTimeGateTemplate( int a_tid )
    {
        if( m_timeGateTemplates.IsNullOrEmpty() ) { return null; }

        TimeGateTemplate result = null;

        // The loop does not break, so if two templates share a TID, the last one wins.
        for( int i = 0; i < m_timeGateTemplates.Count; ++i )
        {
            TimeGateTemplate template = m_timeGateTemplates[ i ];
            if( template != null && template.TID == a_tid )
            {
                result = template;
            }
        }

        return result;
    }

    public TimeGateTemplate GetRandomTimeGate()
    {
        if( m_timeGateTemplates.IsNullOrEmpty() ) { return null; }

        // The int overload of Random.Range excludes the upper bound, so the index is always in
        // range; null entries are not filtered out here.
        int index = UnityEngine.Random.Range( 0, m_timeGateTemplates.Count );
        return m_timeGateTemplates[ index ];
    }

}
