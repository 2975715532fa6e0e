/*
 * Handler signature in the schema namespace, taking the sender and ValidationEventArgs.
 */
namespace Newtonsoft.Json.Schema
{
  public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
