using Platform.MissionSystem;

/// <summary>
/// Payload of the achievement award event: the progress of the mission that was awarded.
/// </summary>
public class AchievementAwardData : EventData
{
	public MissionProgress m_MissionProgress;
}
