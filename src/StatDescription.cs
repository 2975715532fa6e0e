/*
 * Defines a serializable stat definition holding a name, a starting value kept as text, a type,
 * rounding settings, the names of dependent stats with an operator, and three persistence flags.
 * The type is grouped two ways: into a broad category, and into the base numeric type that a
 * formula, list or secure variant belongs to. Dependents are stored by name only, so walking them
 * needs a caller-supplied lookup, which ContainsReference uses to search the dependency graph
 * depth-first.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StatDescription
{
  public enum StatType : int
  {
    StatBigFloat = 0,
    StatBigFloatFormula = 1,
    StatBigFloatList = 2,
    StatBigInt = 3,
    StatBigIntFormula = 4,
    StatBigIntList = 5,
    StatFloat = 6,
    StatFloatFormula = 7,
    StatFloatList = 8,
    StatInt = 9,
    StatIntFormula = 10,
    StatIntList = 11,
    StatText = 12,
    StatIntOverridable = 13,
    StatSecureInt = 14,
    StatSecureREMOVED = 15,
    StatSecureBigInt = 16,
    StatSecureBigFloat = 17,
  }

  public enum StatCategory
  {
    Unknown,
    CategoryBasic,
    CategoryFormula,
    CategoryList,
    CategoryText
  }

  /// <summary>
  /// Looks up a stat by name; ContainsReference treats a null result as an unknown name and skips
  /// it.
  /// </summary>
  public delegate StatDescription StatFinder(string a_name);

  [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
  public string m_name = string.Empty;

  [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
  public string m_value = "0";

  public StatType m_type = StatType.StatBigInt;

  public BigInteger.RoundingModeType m_roundMode = BigInteger.RoundingModeType.RoundNearest;
  public string m_roundValue = "0";

  public List<string> m_dependents;
  public StatMath.Operator m_operator = StatMath.Operator.Multiplication;

  public bool m_persist;

  public bool m_NewGamePersist;

  public bool m_resetPersist;

  public StatDescription() { }

  /// <summary>
  /// Copies into a new dependents list, so editing the copy's list leaves the source unchanged; a
  /// null list stays null.
  /// </summary>
  public StatDescription(StatDescription a_stat)
  {
    this.m_roundMode = a_stat.m_roundMode;
    if (a_stat.m_dependents != null)
    {
      this.m_dependents = new List<string>();
      this.m_dependents.AddRange(a_stat.m_dependents);
    }
    this.m_operator = a_stat.m_operator;
    this.m_type = a_stat.m_type;
    this.m_name = a_stat.m_name;
    this.m_value = a_stat.m_value;
    this.m_roundValue = a_stat.m_roundValue;
    this.m_persist = a_stat.m_persist;
    this.m_NewGamePersist = a_stat.m_NewGamePersist;
    this.m_resetPersist = a_stat.m_resetPersist;
  }

  /// <summary>
  /// Any type not listed here, such as StatSecureREMOVED, falls through to Unknown.
  /// </summary>
  public StatCategory TypeCategory
  {
    get
    {
      switch(m_type)
      {
        case StatType.StatBigFloat:
        case StatType.StatBigInt:
        case StatType.StatFloat:
        case StatType.StatInt:
        case StatType.StatIntOverridable:
        case StatType.StatSecureInt:
        case StatType.StatSecureBigInt:
        case StatType.StatSecureBigFloat:
          return StatCategory.CategoryBasic;

        case StatType.StatBigFloatFormula:
        case StatType.StatBigIntFormula:
        case StatType.StatFloatFormula:
        case StatType.StatIntFormula:
          return StatCategory.CategoryFormula;

        case StatType.StatBigFloatList:
        case StatType.StatBigIntList:
        case StatType.StatFloatList:
        case StatType.StatIntList:
          return StatCategory.CategoryList;

        case StatType.StatText:
          return StatCategory.CategoryText;

        default:
          break;
      }

      return StatCategory.Unknown;
    }
  }

  public int NumDependents
  {
    get { return (m_dependents != null) ? m_dependents.Count : 0; }
  }

  /// <summary>
  /// The a_checked stack holds the names on the current search path, and meeting one of them again
  /// returns true, so any loop counts as a reference. For example, if A depends on B and B on A,
  /// A.ContainsReference("C") pushes A and B, finds A already on the stack and returns true even
  /// though C never appears.
  /// </summary>
  public bool ContainsReference(string a_name, StatFinder FindStat, Stack<string> a_checked = null)
  {
    if(a_checked == null)
    {
      a_checked = new Stack<string>();
    }
    else if(a_checked.Contains(m_name))
    {
      return true;
    }

    a_checked.Push(m_name);
    if(a_name == m_name)
    {
      return true;
    }

    if(NumDependents > 0)
    {
      foreach(var dependentName in m_dependents)
      {
        if(dependentName == a_name)
        {
          return true;
        }

        // A name the lookup cannot resolve is skipped rather than treated as a failure.
        var dependentStat = FindStat(dependentName);
        if(dependentStat == null)
        {
          continue;
        }

        if(dependentStat.ContainsReference(a_name, FindStat, a_checked))
        {
          return true;
        }
      }
    }

    // Popping only when nothing was found lets a sibling branch visit this stat again without it
    // looking like a loop.
    a_checked.Pop();
    return false;
  }

  /// <summary>
  /// A formula, list or secure variant matches only its base type, not itself. For example, a
  /// StatSecureBigInt matches StatBigInt but not StatSecureBigInt, because its case returns before
  /// the final equality test. Base types and StatText match only themselves.
  /// </summary>
  public bool DerivesFrom(StatType a_type)
  {
    switch(m_type)
    {
      case StatType.StatBigFloatFormula:
      case StatType.StatBigFloatList:
      case StatType.StatSecureBigFloat:
        return (a_type == StatType.StatBigFloat);

      case StatType.StatBigIntFormula:
      case StatType.StatBigIntList:
      case StatType.StatSecureBigInt:
        return (a_type == StatType.StatBigInt);

      case StatType.StatFloatFormula:
      case StatType.StatFloatList:
        return (a_type == StatType.StatFloat);

      case StatType.StatIntFormula:
      case StatType.StatIntList:
      case StatType.StatSecureInt:
      case StatType.StatIntOverridable:
        return (a_type == StatType.StatInt);
    }

    return (m_type == a_type);
  }

  /// <summary>
  /// Orders stats by name, in the shape that List.Sort accepts as a comparison.
  /// </summary>
  public static int Compare(StatDescription a_lhs, StatDescription a_rhs)
  {
    return string.Compare(a_lhs.m_name, a_rhs.m_name);
  }
}

public abstract class StatWrapper
{
  public abstract string ToDebugString();
}
