/*
 * Bit flags for schema value types; Any is 127, which is all seven flags from 1 to 64 added
 * together.
 */
using System;

namespace Newtonsoft.Json.Schema
{
  [Flags]
  public enum JsonSchemaType
  {
    // Consolidated Values
    Any = 127,
    None = 0,

    // Value flags
    Array = 32,
    Boolean = 8,
    Float = 2,
    Integer = 4,
    Null = 64,
    Object = 16,
    String = 1,
  }
}
