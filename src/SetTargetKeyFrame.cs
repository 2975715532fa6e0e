/*
 * Looks up a keyframe by name in the context's current action and stores it as the context's
 * target, which GameAction.UpdateAction runs at the start of its next update. A null context
 * returns false, while an empty name or an unknown keyframe still returns true.
 */
using UnityEngine;
  
public class SetTargetKeyFrame : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_keyFrameName = string.Empty;

	public override bool RunCommand( GameActionContext a_context ) 
	{
		if(a_context == null)
		{	
			return(false);
		}
		
		if(string.IsNullOrEmpty(m_keyFrameName))
		{
			return(true);
		}
		KeyFrame targetKeyFrame = a_context.GetAction().FindKeyFrame(m_keyFrameName);
        if (targetKeyFrame != null)
        {
            a_context.SetTargetKeyFrame(targetKeyFrame);
        }

		return(true);	
	}
}
