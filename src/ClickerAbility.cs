using System;

/// <summary>
/// Base of the key frame commands: names an ability variable and holds its value and the value's
/// type.
/// </summary>
[Serializable]
public class ClickerAbility
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public string m_abilityVar;

    public Type AbilityVarDataType { get; set; }

    public virtual object AbilityValue { get; set; }

    public virtual ClickerAbility Clone()
    {
        ClickerAbility retAbility = new ClickerAbility();
        retAbility.m_abilityVar = m_abilityVar;
        retAbility.AbilityVarDataType = AbilityVarDataType;
        retAbility.AbilityValue = AbilityValue;
        return retAbility;
    }
}
