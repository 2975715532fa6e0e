using UnityEngine;

/// <summary>
/// Transient data holding the applied StatModifier
/// </summary>
[System.Serializable]
public class StatModifierData : CommandActionData
{
    public StatModifier Modifier { get; set; }
}

/// <summary>
/// Adds a copy of the configured modifier to the global stat table and keeps the copy in context
/// data so a later removal can find it.
/// </summary>
public class ApplyStatListIntModifierAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sModifierName = string.Empty;
    [PropertyFlags( PropertyFlags.PF_SAVE )]
	public StatListIntModifier m_statModifier = new StatListIntModifier();

    public override bool RunCommand(GameActionContext a_context)
    {
        if (GlobalStats.Loaded)
        {
            StatModifierData data = new StatModifierData();
            // A fresh copy per run keeps the serialized template from being shared between runs.
            StatListIntModifier modifier = m_statModifier.Clone() as StatListIntModifier;
            if (!string.IsNullOrEmpty(m_sModifierName))
            {
                // The name is written to the copy, as cloning gives it a fresh one.
                modifier.Name = m_sModifierName;
            }
            data.Modifier = modifier;
            a_context.AddData(data, null);

            // The data is registered before the modifier is applied.
            modifier.AddModifier(GlobalStats.Table);
        }
        return (true);
    }
    public override void Stop(GameActionContext a_pContext)
    {
        StatModifierData data = a_pContext.GetDataByType<StatModifierData>();
        if (data != null && data.Modifier != null)
        {
            // Removal goes through the copy stored in context data, not the template.
            data.Modifier.RemoveModifier();
        }
    }
}

//Removes an existing StatModifier from the stat table via name or if no
//name is set it tries to remove the modifier from context data
public class RemoveStatModifierAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sModifierName = string.Empty;

    /// <summary>
    /// Runs only while a game and a context exist; nothing is removed otherwise.
    /// </summary>
    public override bool RunCommand(GameActionContext a_context)
    {
        if (Game.instance != null && a_context != null)
        {
            if (!string.IsNullOrEmpty(m_sModifierName))
            {
                if (GlobalStats.Loaded)
                {
                    // A name removes the modifier of that name from the int stat lists of the
                    // table; without a name, the copy stored by the apply action is used.
                    foreach (Stat stat in GlobalStats.Table.AllStats)
                    {
                        StatList<long> list = stat as StatList<long>;
                        if (list != null)
                        {
                            list.RemoveStat(m_sModifierName);
                        }
                    }
                }
            }
            else
            {
                //Try to get the modifier from context data
                StatModifierData modifierData = a_context.GetDataByType<StatModifierData>();
                if (modifierData != null && modifierData.Modifier != null)
                {
                    modifierData.Modifier.RemoveModifier();
                }
            }
        }
        return (true);
    }
}
