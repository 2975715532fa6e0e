namespace Platform.MissionSystem
{
  // determines repeat behaviours for a given task or arc
  public enum RepeatType
  {
    // don't repeat
    NEVER,
	
    // repeat daily
    DAILY,
  }
}
