/// <summary>
/// Marks a field that holds an asset by name and loads it on demand.
/// </summary>
public interface ISerializedAsset
{
}
