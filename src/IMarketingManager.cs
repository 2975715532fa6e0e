/// <summary>
/// The marketing manager as CoreManagers finds it (MarketingManager).
/// </summary>
public interface IMarketingManager
{
}
