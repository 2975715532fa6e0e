/*
 * Handler signature for PropertyChanging, taking the sender and PropertyChangingEventArgs.
 */
using System.ComponentModel;

namespace Newtonsoft.Json.ObservableSupport
{
  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
