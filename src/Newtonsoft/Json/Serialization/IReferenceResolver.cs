/*
 * Maps objects to string references and back, with every method taking a context object alongside
 * the value or reference.
 */
namespace Newtonsoft.Json.Serialization
{
  public interface IReferenceResolver
  {
    object ResolveReference(object context, string reference);
    string GetReference(object context, object value);
    bool IsReferenced(object context, object value);
    void AddReference(object context, string reference, object value);
  }
}
