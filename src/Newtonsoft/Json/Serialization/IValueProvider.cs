/*
 * Gets or sets a value on the target object passed to each call.
 */
namespace Newtonsoft.Json.Serialization
{
  public interface IValueProvider
  {
    void SetValue(object target, object value);
    object GetValue(object target);
  }
}
