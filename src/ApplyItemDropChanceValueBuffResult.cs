/*
 * Parses the talent's string value as a BigInteger and adds it to the global item drop chance base
 * each time it runs. It skips the add when no game exists or the value is null or empty.
 */
using UnityEngine;

public class ApplyItemDropChanceValueBuffResult : TalentResult
{
    public override Result Clone()
    {
        ApplyItemDropChanceValueBuffResult cloneObj = new ApplyItemDropChanceValueBuffResult();
        cloneObj.m_value = m_value;
        return cloneObj;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        Game game = Game.instance;
        // `game` uses Unity's bool conversion, which is false for a destroyed object as well as
        // for null.
        if (game && m_value != null && m_value != string.Empty)
        {
            GlobalStats.ItemChanceBase.Add(new BigInteger(m_value));
        }
        return true;
    }
}
