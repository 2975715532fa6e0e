/*
 * Turns the relic tab alert on or off from IconAlertControl.HasRelicToAlert.
 */
#region

using UnityEngine;

#endregion

public class RelicTabIconAlertControl : IconAlertControl
{
    protected override void AlertUpdate()
    {
        SetAlertActive(IconAlertControl.HasRelicToAlert());
    }
}
