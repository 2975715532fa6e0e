namespace Platform.MissionSystem
{
  // kinds of mission lists the mission container can collect
  public enum MissionType
  {
    ACHIEVEMENT,
  }
}
