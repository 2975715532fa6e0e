/// <summary>
/// Compares this client with the published version; an out-of-date client or data is reported
/// through OBMELIO's ClientOutOfDateEvent and DataOutOfDateEvent.
/// </summary>
public class ClientVersionCheck
{
	public void Run()
	{
		OBMELIO.CheckClientVersion(true, true, null, null);
	}
}
