/*
 * Turns the source object's hero visual to face the current camera position or the enemy position,
 * first saving its Euler angles in the context's AbilityData. Stop writes those angles back when
 * the ability is interrupted. Both paths need a DataCacheBehavior with a HeroVisual, and angles
 * are only saved and restored when the context holds an AbilityData.
 */
using UnityEngine;
using Platform.Logging;
  
public class ToggleRotateHeroToCameraAction : KeyFrameAction 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnabled = true; 

	public override bool RunCommand(GameActionContext a_context)
	{
        if (a_context == null)
        {
            Platform.Logging.Logger.LogError("ToggleRotateHeroToCameraAction", "Context Is Null!");
            // A null context is logged but still reported as success.
            return (true);
        }
        GameObject hero = a_context.SourceGameObject;
        if (hero)
        {
            DataCacheBehavior dCache = hero.GetComponent<DataCacheBehavior>();
            if (dCache && dCache.HeroVisual)
            {
                // Store hero rotation first
                AbilityData data = a_context.GetDataByType<AbilityData>();
                if (data != null)
                {
                    // Saved before LookAt; saving afterwards would store the turned rotation, and
                    // Stop could not undo the turn. Each run overwrites the saved angles, so after
                    // an enable run and then a disable run, Stop restores the angles from before
                    // the disable run.
                    data.HeroRotation = dCache.HeroVisual.transform.eulerAngles;
                }
                // Toggle rotation target
                if (m_bEnabled)
                {
                    dCache.HeroVisual.transform.LookAt(Game.instance.GetCurrentCameraPosition());
                }
                else
                {
                    dCache.HeroVisual.transform.LookAt(Game.instance.m_enemyPosition);
                }
            }
        }
        return (true);
	}

    /// <summary>
    /// Executed when ability command queue is interrupted or cancelled.
    /// Restore hero rotation to the stored value.
    /// </summary>
    public override void Stop( GameActionContext a_context )
    {
        if(a_context != null && a_context.SourceGameObject)
        {
            DataCacheBehavior dCache = a_context.SourceGameObject.GetComponent<DataCacheBehavior>();
            if (dCache && dCache.HeroVisual)
            {
                AbilityData data = a_context.GetDataByType<AbilityData>();
                if (data != null)
                {
                    // Without AbilityData nothing is restored.
                    dCache.HeroVisual.transform.eulerAngles = data.HeroRotation;
                }
            }
        }
    }
}
