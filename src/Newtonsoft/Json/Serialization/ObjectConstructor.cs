/*
 * Delegate that builds an object from a variable argument list and returns it as object.
 */
namespace Newtonsoft.Json.Serialization
{
  public delegate object ObjectConstructor<T>(params object[] args);
}
