/*
 * Internal contract that exposes the Type named as a metadata class.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
  internal interface IMetadataTypeAttribute
  {
    Type MetadataClassType { get; }
  }
}
