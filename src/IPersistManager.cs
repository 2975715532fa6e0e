/// <summary>
/// The persistence manager as CoreManagers finds it (PersistenceManager).
/// </summary>
public interface IPersistManager
{
}
