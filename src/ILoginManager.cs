/// <summary>
/// The login manager as CoreManagers finds it (LoginManager).
/// </summary>
public interface ILoginManager
{
}
