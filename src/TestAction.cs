/*
 * Debug keyframe commands. One logs the frame count, the context's last and current action times
 * and saved text. Another logs the source object's name and position. The other two only return
 * true.
 */
using UnityEngine;
using Platform.Logging;


public class TestAction : KeyFrameAction 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_debugText = string.Empty;

	public override bool RunCommand(GameActionContext a_context)
	{
		// LAT and CAT are the bounds UpdateAction uses to pick which keyframes run.
		LogAction(a_context, LogLevel.Status, "(" + Time.frameCount + " - LAT: " + a_context.LastActionTime + " CAT:" + a_context.CurrentActionTime + ") -- " + m_debugText);
		return(true);
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TestActionDumpPosition : KeyFrameAction
{
	public override bool RunCommand(GameActionContext a_context)
	{
		if(a_context != null)
		{
			Platform.Logging.Logger.LogStatus( "DUMP POSITION:" , a_context.SourceGameObject.name + " is located at " + a_context.SourceGameObject.transform.position);
		}
		return(true);
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TestActionPauseGame : KeyFrameAction
{
	public override bool RunCommand(GameActionContext a_context)
	{
		return(true);
	}
}

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class TestActionDumpData : KeyFrameAction
{
	public override bool RunCommand(GameActionContext a_context)
	{
		if(a_context != null && a_context.SourceGameObject)
		{
		}
		return(true);
	}
}
