/// <summary>
/// The AppsFlyer manager as CoreManagers finds it (AppsFlyerMarketing).
/// </summary>
public interface IAppsFlyerManager
{
}
