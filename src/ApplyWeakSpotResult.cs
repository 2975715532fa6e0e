/*
 * Starts a repeating weak spot built from cached WeakSpotData and, on each click of it, runs a
 * nested list of results. RunResult caches the data by TID, wraps it in a WeakSpotInstance, hooks
 * its click event and hands it to WeakSpotManager. UndoResult stops the repeat through the stored
 * instance. Clone copies the TID and a clone of the nested list, not the running instance.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Platform;

[Serializable]
public class ApplyWeakSpotResult : ClickerEffects.ClickerResult
{
  private const string SUBSYSTEM = "WeakSpotResult";

  [SerializeField]
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  [TemplateIDField(typeof(WeakSpotData), "WeakSpotData", "Weak spot data")]
  private int m_weakSpotDataTID;

  private WeakSpotInstance m_weakSpotInstance;

  [SerializeField]
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  private ClickerEffects.ClickerResultList m_clickedWeakPointResults = new ClickerEffects.ClickerResultList();

  public override bool RunResult(EventParticipant a_participant)
  {
    // Cached through AssetCacher with a count of 1 and the Remove flush method; a null result is
    // only logged.
    WeakSpotData weakspotData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<WeakSpotData>(m_weakSpotDataTID, 1, AssetCacher.FlushMethod.Remove);
    if(weakspotData != null)
    {
      m_weakSpotInstance = new WeakSpotInstance(weakspotData);
      
      if(m_weakSpotInstance != null)
      {
        m_weakSpotInstance.OnWeakspotClickedEvent += WeakspotClicked;
        Platform.Utility.MonoSingleton<WeakSpotManager>.Instance.StartRepeatingWeakSpot(m_weakSpotInstance);
      }
      else
      {
        Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to create the weakspot instance.");
      }
    }
    else
    {
      Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to find WeakSpotData if TID: " + m_weakSpotDataTID);
    }

    return true;
  }

  public override bool UndoResult()
  {
    if(m_weakSpotInstance != null)
    {
      // Skipped when no run has created an instance.
      Platform.Utility.MonoSingleton<WeakSpotManager>.Instance.StopRepeatingWeakSpot(m_weakSpotInstance);
    }

    return true;
  }

  private void WeakspotClicked()
  {
    if(m_clickedWeakPointResults != null)
    {
      foreach(Result result in m_clickedWeakPointResults.GetResults())
      {
        // Nested results get no participant. For example, an ApplyStatResult set to the Hero table
        // logs an error and changes nothing.
        result.RunResult(null);
      }
    }
  }

  public override Result Clone()     
  {
    ApplyWeakSpotResult clone = new ApplyWeakSpotResult();
    clone.m_weakSpotDataTID = m_weakSpotDataTID;
    clone.m_clickedWeakPointResults = m_clickedWeakPointResults.Clone() as ClickerEffects.ClickerResultList;
    return clone; 
  }
}
