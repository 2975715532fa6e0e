/*
 * Acts as a tutorial condition that is met once a Toggle tied to the tutorial ID is switched on.
 * Start walks the tutorial's locked UI objects, takes the first one that has a Toggle, enables its
 * TutorialUIObjectBehavior and stops. IsSatisfied polls the toggle's state on each call instead of
 * listening for events, and Cleanup just drops the reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityEngine.UI;


[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class EverClickerTogglePress : Instruction.PopupCondition
{
    public int m_TutorialID;
    protected Toggle m_toggle = null;

    public override void Start()
    {
        List<GameObject> data = null;
        if ( EverClickerTutorialManager.Instance.LockedUIObjectsMap.TryGetValue( m_TutorialID, out data) )
        {
            foreach ( GameObject obj in data)
            {
                if ( obj == null )
                {
                    continue;
                }
                // The field is overwritten on each pass, so after the loop it holds either the
                // first Toggle found or null.
                m_toggle = obj.GetComponent<Toggle>();
                if ( m_toggle == null )
                {
                    continue;
                }

                TutorialUIObjectBehavior behavior = obj.GetComponent<TutorialUIObjectBehavior>();
                if ( behavior != null )
                {
                    behavior.Enable( true );
                }

                break;
            }
        }

        if ( m_toggle == null )
        {
            Logger.LogError( "Tutorial", "Tutorial " + m_TutorialID + " has a Button Press close condition, but no buttons are defined"  );
        }
    }

    public override bool IsSatisfied()
    {
        // With no toggle found the condition counts as met, so it never blocks.
        return m_toggle == null || m_toggle.isOn;
    }

    public override void Cleanup()
    {
        m_toggle = null;
    }
}
