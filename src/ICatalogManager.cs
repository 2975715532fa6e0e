/// <summary>
/// The store catalog manager as CoreManagers finds it (Store.Catalog).
/// </summary>
public interface ICatalogManager
{
}
