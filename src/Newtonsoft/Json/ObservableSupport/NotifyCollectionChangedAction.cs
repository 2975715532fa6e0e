/*
 * Kinds of collection change, numbered Add 0, Remove 1, Replace 2, Move 3, Reset 4.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  public enum NotifyCollectionChangedAction
  {
    // Values
    Add = 0,
    Move = 3,
    Remove = 1,
    Replace = 2,
    Reset = 4
  }
}
