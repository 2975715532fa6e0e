/*
 * Turns the quest tab alert on or off from IconAlertControl.HasQuestToAlert.
 */
#region

using UnityEngine;

#endregion

public class QuestTabIconAlertControl : IconAlertControl
{
    protected override void AlertUpdate()
    {
        SetAlertActive(IconAlertControl.HasQuestToAlert());
    }
}
