/// <summary>
/// What Reachability reports. Not_Reachable: the device has no network. No_Connection: the game
/// is set to stay offline ("OBMELIO.AlwaysOffline"). Limited: the device has a network but the
/// last requests got no answer. Full: the network answers.
/// </summary>
public enum ReachabilityStatus
{
	Not_Reachable,
	No_Connection,
	WiFi_Limited,
	WiFi_Full,
	Mobile_Limited,
	Mobile_Full
}
