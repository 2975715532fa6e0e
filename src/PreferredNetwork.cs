/// <summary>
/// Which device networks a web request may go out on. UseDefault (the default value) takes the
/// "OBMELIO.Network" setting.
/// </summary>
public enum PreferredNetwork
{
	UseDefault,
	WiFiOnly,
	Any
}
