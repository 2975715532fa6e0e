/// <summary>
/// The form an asset manifest file is stored in.
/// </summary>
public enum ManifestType
{
	BINARY,
	JSON
}
