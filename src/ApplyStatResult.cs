/*
 * Adds a configured value to a named stat when run and subtracts it again when undone. RunResult
 * picks the global table or the participant's hero table by m_statsTableType, finds the stat and
 * caches the table for UndoResult. The non-generic ApplyStatModifier parses the text value by
 * m_statType and scales it by StatEffectMultiplier, and the generic overload casts the stat and
 * calls Add or Subtract. Failures are logged, and RunResult and UndoResult return true on every
 * path.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Globalization;

using Platform;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

[Serializable]
public class ApplyStatResult : ClickerEffects.ClickerResult
{
  /// <summary>
  /// GetStatsTable resolves only Global and Hero; any other value yields a null table and a logged
  /// error.
  /// </summary>
  public enum StatsTableType
  {
    Global,
    Hero,
    Player
  }

  /// <summary>
  /// Looked up with TryGetStat in the chosen table, both when applying and when undoing.
  /// </summary>
  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  public string m_statName;

  [PropertyFlags(PropertyFlags.PF_SAVE), SerializeField]
  public StatDescription.StatType m_statType = StatDescription.StatType.StatInt;

  /// <summary>
  /// Text form of the modifier. It is parsed on each apply and undo according to m_statType, and
  /// shown unscaled as the VALUE madlib.
  /// </summary>
  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  public string m_statValue;

  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  public string m_additionalMadlibCalculationStat;

  [SerializeField, PropertyFlags(PropertyFlags.PF_SAVE)]
  public StatsTableType m_statsTableType;

  /// <summary>
  /// Scales the parsed value on both add and subtract. Undo reads the current value, so it must be
  /// the same as at run time for the subtraction to match the addition.
  /// </summary>
  private float m_statEffectMultiplier = 1.0f;
  /// <summary>
  /// True only when RunResult's modifier went in; UndoResult subtracts nothing unless it is set.
  /// </summary>
  private bool m_appliedStat = false;
  /// <summary>
  /// The table resolved by RunResult, so UndoResult works on the same table without needing the
  /// participant.
  /// </summary>
  private StatsTable m_statsTable;

  public float StatEffectMultiplier
  {
    get { return m_statEffectMultiplier; } 
    set { m_statEffectMultiplier = value; }
  }

  public override bool RunResult(EventParticipant a_participant)
  {
    StatsTable statsTable = GetStatsTable(a_participant);
    m_statsTable = statsTable;
    // GetStatsTable has already logged why the table is missing.
    if(statsTable == null)
      return true;

    Stat stat = statsTable.TryGetStat(m_statName);
    if(stat == null)
    {
      Logger.LogError("ApplyStatResult", string.Format("StatsTable[{0}] does not have a stat with name[{1}]", m_statsTableType, m_statName));
      return true;
    }

    // Its outcome decides whether UndoResult will subtract anything.
    m_appliedStat = ApplyStatModifier(stat, true);
    if(!m_appliedStat)   
      Logger.LogError("ApplyStatResult", string.Format("Unable to Add Stat[{0}] from StatsTable[{1}]", m_statName, m_statsTableType));

    return true;
  }

  public override bool UndoResult()
  {
    if(!m_appliedStat)
      return true;

    if(m_statsTable == null)
    {
      Logger.LogError("ApplyStatResult", string.Format("UndoResult - Unable to remove Stat[{0}] because cached StatsTable is null", m_statName));
      return true;
    }

    Stat stat = m_statsTable.TryGetStat(m_statName);
    if(stat == null)
    {
      Logger.LogError("ApplyStatResult", string.Format("UndoResult - StatsTable[{0}] does not have a stat with name[{1}]", m_statsTableType, m_statName));
      return true;
    }

    if(!ApplyStatModifier(stat, false))
    {
      Logger.LogError("ApplyStatResult", string.Format("UndoResult - Unable to remove Stat[{0}] from StatsTable[{1}]", m_statName, m_statsTableType));
      return true;
    }

    // Back to neutral after a successful undo, so a later run is unscaled unless the multiplier is
    // set again.
    StatEffectMultiplier = 1.0f;

    return true;
  }

  public override Result Clone()     
  {
    ApplyStatResult clone = new ApplyStatResult();
    clone.m_statName = m_statName;
    clone.m_statType = m_statType;
    clone.m_statValue = m_statValue;
    clone.m_statsTableType = m_statsTableType;
    // Copies the current multiplier rather than the default, so a scaled instance yields scaled
    // clones.
    clone.StatEffectMultiplier = StatEffectMultiplier;

    return clone;
  }

  private StatsTable GetStatsTable(EventParticipant a_participant)
  {
    StatsTable statsTable = null;
    string errorString = null;

    if(m_statsTableType == StatsTableType.Global)
    {
      // Global needs both a game instance and loaded GlobalStats; otherwise the table stays null
      // and errorString gives the reason.
      if(Game.instance == null || GlobalStats.Loaded == false)
        errorString = "Game instance/LiveStats is null";
      else
        statsTable = GlobalStats.Table;     
    }
    else if(m_statsTableType == StatsTableType.Hero)
    {
      if(a_participant == null)
        errorString = "EventParticipant is null. This is needed to get the HeroEventData";
      else
      {
        // Hero tables come from the participant's HeroEventData, checked link by link so each
        // missing piece gets its own message.
        HeroEventData heroEventData = a_participant.GetDataByType<HeroEventData>();
        if(heroEventData == null || heroEventData.HeroData == null)
          errorString = "EventParticipant does not have valid HeroEventData";
        else
        {
          if(heroEventData.HeroData.HeroStats == null || heroEventData.HeroData.HeroStats.Table == null)
            errorString = "Stats Table is invalid/null for HeroTemplate - " + heroEventData.HeroData.DebugName;
          else
            statsTable = heroEventData.HeroData.HeroStats.Table;
        }
      }
    }

    // Catches a null table that no branch explained, such as the Player type.
    if(String.IsNullOrEmpty(errorString) && statsTable == null)
      errorString = "StatsTable is null";

    if(!String.IsNullOrEmpty(errorString))
      Logger.LogError("ApplyStatResult", string.Format("Unable to get StatsTable for Type[{0}]: Error - [{1}]", m_statsTableType, errorString));

    return statsTable;
  }

  private bool ApplyStatModifier(Stat a_statWithoutType, bool a_addStat)
  {
    bool appliedStat = false;
    switch(m_statType)
    {
      case StatDescription.StatType.StatBigFloat:
      case StatDescription.StatType.StatSecureBigFloat:
      {
        BigFloat modifierValue;
        if(!BigFloat.TryParse(m_statValue, out modifierValue))
          Logger.LogError("ApplyStatResult", string.Format("Unable to parse modifier value[{0}] as type [{1}]", m_statValue, BigFloat.BigFloatType));
        else
        {
          // BigFloat values are scaled by plain multiplication: "200" with multiplier 1.5 becomes
          // 300.
          modifierValue *= (BigFloat)StatEffectMultiplier;
          if(ApplyStatModifier<BigFloat>(a_statWithoutType, modifierValue, a_addStat))
            appliedStat = true;
        }
      }
      break;
      case StatDescription.StatType.StatBigInt:
      case StatDescription.StatType.StatSecureBigInt:
      {
        BigInteger modifierValue;
        if(!BigInteger.TryParse(m_statValue, out modifierValue))
          Logger.LogError("ApplyStatResult", string.Format("Unable to parse modifier value[{0}] as type [{1}]", m_statValue, BigInteger.BigIntegerType));
        else
        {
          // Scaling is skipped at exactly 1; any other multiplier goes through
          // BigInteger.GetPercent.
          if(StatEffectMultiplier != 1.0f)
            modifierValue = BigInteger.GetPercent(modifierValue, StatEffectMultiplier);
            
          if(ApplyStatModifier<BigInteger>(a_statWithoutType, modifierValue, a_addStat))
            appliedStat = true;
        }
      }
      break;
      case StatDescription.StatType.StatFloat:
      {
        double modifierValue;
        // Invariant culture with thousands separators, so "1,000.5" parses the same under any
        // device locale.
        if(!double.TryParse(m_statValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out modifierValue))
          Logger.LogError("ApplyStatResult", string.Format("Unable to parse modifier value[{0}] as type [{1}]", m_statValue, BasicTypes.DoubleType));
        else
        {
          modifierValue *= StatEffectMultiplier;
          if(ApplyStatModifier<double>(a_statWithoutType, modifierValue, a_addStat))
            appliedStat = true;
        }
      }
      break;
      case StatDescription.StatType.StatInt:
      case StatDescription.StatType.StatIntOverridable:
      case StatDescription.StatType.StatSecureInt:
      {
        long modifierValue;
        // Plain long.TryParse takes only an integer in the current culture, so a value such as
        // "2.5" fails and is only logged.
        if(!long.TryParse(m_statValue, out modifierValue))
          Logger.LogError("ApplyStatResult", string.Format("Unable to parse modifier value[{0}] as type [{1}]", m_statValue, BasicTypes.LongType));
        else
        {
          // The product is a float and the cast truncates toward zero: 5 with multiplier 1.5 gives
          // 7.5, then 7.
          modifierValue = (long)(modifierValue * StatEffectMultiplier);
          if(ApplyStatModifier<long>(a_statWithoutType, modifierValue, a_addStat))
            appliedStat = true;
        }
      }
      break;
      case StatDescription.StatType.StatText:
      {
        // Text is passed through unscaled.
        string modifierValue = m_statValue;
        if(ApplyStatModifier<string>(a_statWithoutType, modifierValue, a_addStat))
          appliedStat = true;
      }
      break;
      case StatDescription.StatType.StatSecureREMOVED:
      case StatDescription.StatType.StatBigFloatFormula:
      case StatDescription.StatType.StatBigFloatList:
      case StatDescription.StatType.StatBigIntFormula:
      case StatDescription.StatType.StatBigIntList:
      case StatDescription.StatType.StatFloatFormula:
      case StatDescription.StatType.StatFloatList:
      case StatDescription.StatType.StatIntFormula:
      case StatDescription.StatType.StatIntList:
      // Formula types, list types and any unknown type are only logged; the stat is left unchanged
      // and false is returned.
      default:
        Logger.LogError("ApplyStatResult", string.Format("ApplyStatResult does not support StatType[{0}]", m_statType));
        break;
    }

    return appliedStat;
  }
  
  private bool ApplyStatModifier<T>(Stat a_untypedStat, T a_value, bool a_addStat)
  {
    // The stat must be a Stat<T> for the T chosen by m_statType; a mismatch with the stat's real
    // type ends here with false.
    Stat<T> typedStat = a_untypedStat as Stat<T>;
    if(typedStat == null)
    {
      Logger.LogError("ApplyStatResult", string.Format("Unable to convert Stat[{0}] to Type[{1}]", a_untypedStat.Name, typeof(T)));
      return false;
    }

    // Add or Subtract may throw, for example on a formula stat; the exception is caught and
    // logged.
    try
    {
      if(a_addStat)
        typedStat.Add(a_value);
      else
        typedStat.Subtract(a_value);
    }
    catch
    {
      Logger.LogError("ApplyStatResult", "Failed to apply stat modifier to " + a_untypedStat.Name + ".  Is it a formula?  Only non-formula stats can be modified.");
    }

    return true;
  }

  public override void GetDisplayInfo(EventParticipant a_participant, ref List<Platform.DisplayInfo> a_inOutList)
  {     
    // Shows the raw configured text, without StatEffectMultiplier.
    MadlibDisplayInfo info = new MadlibDisplayInfo("VALUE", m_statValue);
    a_inOutList.Add(info);
  }
}
