/// <summary>
/// Spell that upgrades the feast hall when one exists and always reports success.
/// </summary>
public class UpgradeSpellAsset : SpellAsset
{
    public override bool Process()
    {
        if (FeastHall.m_instance != null)
        {
            FeastHall.m_instance.UpgradeFeastHall(this);
        }
        return true;
    }
}
