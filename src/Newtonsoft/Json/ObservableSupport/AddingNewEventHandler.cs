/*
 * Handler signature for an adding-new event, taking the sender and AddingNewEventArgs.
 */
using System.ComponentModel;

namespace Newtonsoft.Json.ObservableSupport
{
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
