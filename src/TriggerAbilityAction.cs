using UnityEngine;
  
public class TriggerAbilityAction : KeyFrameAction 
{
	/// <summary>
	/// Triggers the sequence for this ability
	/// </summary>
	public override bool RunCommand(GameActionContext a_context)
	{
        // Context is used without a null check; missing ability data or template is a no-op.
        AbilityData data = a_context.GetDataByType<AbilityData>();
        if (data != null && data.AbilityTemplate != null)
        {
            data.AbilityTemplate.TriggerAbility();
        }

		return(true);	
	}
}
