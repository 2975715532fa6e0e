/*
 * A collectible worth one time gate key. InitKeyVisual sets the base amount to 1, stores the world
 * and the mini-boss flag, and plays the appear sound. On collection, once the base class accepts,
 * it asks TimeGateManager to create a key for that world and shows the next key in the item banner
 * when one is returned.
 */
using UnityEngine;
using Platform.Utility;
using Platform.Logging;
/// <summary>
/// Collectible Visual
/// </summary>
public class TimeGateKeyVisual : CollectibleVisual
{
    public GenericSoundGroup m_soundAppear;
    public GenericSoundGroup m_soundCollect;

    private World m_world;
    private bool m_miniBoss;

    public void InitKeyVisual(World a_world, bool a_miniBoss, Vector3? a_target = null)
    {
        base.Init((BigInteger)1, a_target, false);
        m_world = a_world;
        m_miniBoss = a_miniBoss;
        m_soundAppear.Play(null);
    }

    protected override bool Collect(int a_alreadyCollected, bool a_gameEnding = false)
    {
        if (!base.Collect(a_alreadyCollected, a_gameEnding))
        {
            return false;
        }
        // The base collect has already succeeded by this point, yet the key needs a world, so a
        // missing one reports failure.
        if (m_world == null)
        {
            Platform.Logging.Logger.LogError("TimeGateKeyVisual", "Collect Failed - Unable to get the World");
            return false;
        }

        m_soundCollect.Play(null);
        
        MonoSingleton<TimeGateManager>.Instance.CreateTimeGateKey(m_world, m_miniBoss);
        var key = MonoSingleton<TimeGateManager>.Instance.GetNextTimeGateKey();
        if (key != null)  
        {
            MonoSingleton<ItemBannerManager>.Instance.ShowTimeGateKey(key);
        }

        return true;
    }
}
