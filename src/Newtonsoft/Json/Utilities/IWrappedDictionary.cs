/*
 * Non-generic dictionary view that also exposes the dictionary it wraps.
 */
using System.Collections.Generic;
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
  internal interface IWrappedDictionary : IEnumerable, IDictionary, ICollection
  {
    object UnderlyingDictionary { get; }
  }
}
