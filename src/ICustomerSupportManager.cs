/// <summary>
/// The customer support manager as CoreManagers finds it.
/// </summary>
public interface ICustomerSupportManager
{
}
