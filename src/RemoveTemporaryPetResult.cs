/*
 * Removes the temporary pet named by m_petTID through PetManager when run. It returns early when
 * PetManager has no instance, logs when the id is null or has no pet asset, and reports success on
 * every path.
 */
using Platform;
using UnityEngine;

public class RemoveTemporaryPetResult : ClickerEffects.ClickerResult
{
  [TemplateIDField(typeof(PetAsset), "Pet", "Pet to temporarily give to the player")]
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public int m_petTID;

  public override Result Clone()
  {
    RemoveTemporaryPetResult clone = new RemoveTemporaryPetResult();
    clone.m_petTID = m_petTID;

    return clone;
  }

  public override bool RunResult(EventParticipant a_participant)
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
