/// <summary>
/// A marketing or ad service that KIClientMarketing finds by reflection and sets up once. Its other
/// methods (Awake, OnDestroy, PostEvent...) are called by name.
/// </summary>
public interface IMarketingObject
{
	void Initialize();
}
