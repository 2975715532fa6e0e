/// <summary>
/// The mailbox manager as CoreManagers finds it (MailboxManager).
/// </summary>
public interface IMailboxManager
{
}
