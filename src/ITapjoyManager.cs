/// <summary>
/// The Tapjoy manager as CoreManagers finds it (TapjoyAds).
/// </summary>
public interface ITapjoyManager
{
}
