/// <summary>
/// The text form a serialized bridge keeps its object in.
/// </summary>
public enum SerializerBridgeFormat
{
	JSON,
	SERIALIZER_XML,
	SERIALIZER_ARRAY
}
