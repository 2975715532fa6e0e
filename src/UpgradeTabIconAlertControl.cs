/*
 * Turns the upgrade tab alert on or off from IconAlertControl.HasUpgradesToAlert.
 */
#region

using UnityEngine;

#endregion

public class UpgradeTabIconAlertControl : IconAlertControl
{
    protected override void AlertUpdate()
    {
        SetAlertActive(IconAlertControl.HasUpgradesToAlert());
    }
}
