/*
 * Lets an implementing object turn a string into a converted value, returned as object.
 */
namespace Platform.CSR
{
  public interface IStringConvertible
  {
    object ConvertFromString(string a_string);
  }
}
