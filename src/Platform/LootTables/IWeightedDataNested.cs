using System.Collections.Generic;
using Platform;

namespace Platform.LootTables
{
  /// <summary>
  /// Interface to query data for containers (which should then implement the interface here).
  /// </summary>
  /// <remarks>
  /// I know this looks just a like a generic collection, but the idea is to not constrain the 
  /// implementation to a generic collection (it could be a list item from a database, for example).
  /// </remarks>
  public interface IWeightedDataNested
  {
    /// <summary>
    /// Extract a collection of pairs.  This interface has to live with the pair class we currently
    /// use.
    /// </summary>
    /// <remarks>
    /// We use an ICollection instead of IList here, because an IList cannot be read-only (though it 
    /// is not mandatory that a return value from this property be read only).
    /// </remarks>
    ICollection<WeightedList.Entry> NestedEntries { get; }
  }
}
