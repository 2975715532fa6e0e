/*
 * Contract for objects that expose a CollectionChanged event to subscribers.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  public interface INotifyCollectionChanged
  {
    // Events
    event NotifyCollectionChangedEventHandler CollectionChanged;
  }
}
