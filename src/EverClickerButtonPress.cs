/*
 * Acts as a tutorial condition that is met once the player clicks any Button tied to the tutorial
 * ID. Start looks up that ID in EverClickerTutorialManager's locked UI objects, enables each
 * object's TutorialUIObjectBehavior, and subscribes OnButtonClicked to every Button it finds.
 * IsSatisfied then just reports the flag that a click sets. Cleanup unsubscribes those listeners
 * and resets the flag, so clicks only count between Start and Cleanup.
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
public class EverClickerButtonPress : Instruction.PopupCondition
{
    public int m_TutorialID;
    protected bool m_buttonHit = false;
    protected List<Button> m_buttons = new  List<Button>();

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
                TutorialUIObjectBehavior behavior = obj.GetComponent<TutorialUIObjectBehavior>();
                if ( behavior )
                {
                    behavior.Enable( true );
                }
                Button button = obj.GetComponent<Button>();
                if ( button )
                {
                    AddButton( button );
                }
            }
        }

        // When no buttons are found, the flag is set at once so IsSatisfied returns true rather
        // than waiting on a click that cannot happen.
        if ( m_buttons.Count == 0 )
        {
            Platform.Logging.Logger.LogError( "Tutorial", "Tutorial " + m_TutorialID + " has a Button Press close condition, but no buttons are defined" );
            m_buttonHit = true;
        }
    }

    public override bool IsSatisfied()
    {
        return m_buttonHit;
    }

    public override void Cleanup()
    {
        foreach( Button button in m_buttons )
        {
            if( button != null )
            {
                button.onClick.RemoveListener( OnButtonClicked );
            }
        }
        m_buttons.Clear();

        m_buttonHit = false;
    }



    public void OnButtonClicked()
    {
        OnButtonHit( true );
    }

    /// <summary>
    /// Only a true argument sets the flag, and false never clears an earlier hit; subclasses can
    /// override this to change what counts as a hit.
    /// </summary>
    protected virtual void OnButtonHit( bool a_pressed )
    {
        if( a_pressed )
        {
            m_buttonHit = true;
        }
    }

    protected virtual void AddButton( Button a_button )
    {
        m_buttons.Add( a_button );

        // The button is stored even when no listener is attached, so Cleanup still visits it.
        if ( a_button.onClick != null )
        {
            a_button.onClick.AddListener( OnButtonClicked );
        }
    }
}
