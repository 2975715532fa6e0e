/// <summary>
/// The currency manager as CoreManagers finds it (EverCurrencyManager).
/// </summary>
public interface ICurrencyManager
{
}
