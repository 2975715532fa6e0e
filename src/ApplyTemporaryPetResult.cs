/*
 * Gives the player the temporary pet named by m_petTID on run and removes it on undo, through
 * PetManager's AddTemporaryPet and RemoveTemporaryPet. Both steps do nothing when PetManager has
 * no instance. When the id is null or has no pet asset, they log instead. Every path reports
 * success.
 */
using Platform;
using UnityEngine;

public class ApplyTemporaryPetResult : ClickerEffects.ClickerResult
{
  [TemplateIDField(typeof(PetAsset), "Pet", "Pet to temporarily give to the player")]
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public int m_petTID;

  public override Result Clone()
  {
    ApplyTemporaryPetResult clone = new ApplyTemporaryPetResult();
    clone.m_petTID = m_petTID;

    return clone;
  }

  public override bool RunResult(EventParticipant a_participant)
  {
    if(!PetManager.HasInstance)
      return true;
    
    // The static GetPetAsset check catches an id with no asset before PetManager.Instance is used.
    if(tid.IsNull(m_petTID) || PetManager.GetPetAsset(m_petTID) == null)
    {
      Platform.Logging.Logger.LogError("ApplyTemporaryPetResult", string.Format("Attempted to add invalid pet {0}", m_petTID));
      return true;
    }

    PetManager.Instance.AddTemporaryPet(m_petTID, true);

    return true;
  }

  public override bool UndoResult()
  {
    if(!PetManager.HasInstance)
      return true;
    
    if(tid.IsNull(m_petTID) || PetManager.GetPetAsset(m_petTID) == null)
    {
      Platform.Logging.Logger.LogError("ApplyTemporaryPetResult", string.Format("Attempted to remove invalid pet {0}", m_petTID));
      return true;
    }

    PetManager.Instance.RemoveTemporaryPet(m_petTID);

    return true;
  }
}
