/*
 * Options for an undefined schema id: None 0, UseTypeName 1, UseAssemblyQualifiedName 2.
 */
namespace Newtonsoft.Json.Schema
{
  public enum UndefinedSchemaIdHandling
  {
    // Fields
    None = 0,
    UseAssemblyQualifiedName = 2,
    UseTypeName = 1
  }
}
