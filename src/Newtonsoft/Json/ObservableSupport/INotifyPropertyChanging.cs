/*
 * Contract for objects that expose a PropertyChanging event to subscribers.
 */
using System.ComponentModel;

namespace Newtonsoft.Json.ObservableSupport
{
  public interface INotifyPropertyChanging
  {
    // Events
    event PropertyChangingEventHandler PropertyChanging;
  }
}
