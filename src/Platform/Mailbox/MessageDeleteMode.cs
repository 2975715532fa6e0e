namespace Platform.Mailbox
{
	/// <summary>
	/// How a mail the client builds itself is deleted; SELF_AND_SERVER removes it locally and on
	/// the server.
	/// </summary>
	public enum MessageDeleteMode
	{
		SELF_AND_SERVER
	}
}
