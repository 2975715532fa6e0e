using Platform.MissionSystem;
using ServerShared;

/// <summary>
/// Payload of EVENT_ON_ACHIEVEMENT_AWARD: the progress of the mission whose award is pending.
/// </summary>
public class AchievementAwardData : EventData
{
	public MissionProgress m_MissionProgress;

	public AchievementAwardData()
	{
	}
}
