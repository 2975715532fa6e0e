/// <summary>
/// Marks a field that keeps an object in serialized text form.
/// </summary>
public interface ISerializedObject
{
}
