/// <summary>
/// Relic spell whose processing shows the relic popup when a feast hall exists, succeeding even
/// without a screen.
/// </summary>
public class RelicSpellAsset : SpellAsset
{
    public override bool Process()
    {
        if (FeastHall.m_instance != null)
        {
            if (FeastHallScreen.Instance != null)
            {
                FeastHallScreen.Instance.ShowRelicPopup(this);
            }
            return true;
        }
        return false;
    }
}
