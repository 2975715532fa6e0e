/*
 * Binary operators whose Description is a format pattern, with {0} as the left operand and {1} as
 * the right; Minimum applied to 2 and 5 reads min(2, 5).
 */
using System.ComponentModel;

namespace StatMath
{
  // binary operators with their display format
  public enum Operator
  {
    [Description("{0} + {1}")]
    Addition,

    [Description("{0} - {1}")]
    Subtraction,

    [Description("{0} * {1}")]
    Multiplication,

    [Description("{0} / {1}")]
    Division,

    [Description("{0} ^ {1}")]
    Exponentiation,

    [Description("min({0}, {1})")]
    Minimum,

    [Description("max({0}, {1})")]
    Maximum,
  }
}
