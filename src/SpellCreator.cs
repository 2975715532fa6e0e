/*
 * Sells the immediate casting of a spell. Init loads the SpellAsset lazily through AssetCacher
 * from m_spellTID, and OnBeforeSerialize writes the loaded spell's TID back before saving.
 */
using Newtonsoft.Json;
using Platform.Utility;
using System.Collections.Generic;
using UnityEngine;

[JsonObject]
public class SpellCreator : EverStoreCreator
{
    public uint m_spellTID;

    [JsonIgnore]
    public SpellAsset m_spell;

    [JsonIgnore]
    public override bool CanRefund { get { return false; } }

    [JsonIgnore]
    public override uint ID { get { return m_spellTID; } }

    public override List<CommonDisplayData> GetDisplayData(object a_created = null)
    {
        Init();

        List<CommonDisplayData> dataList = new List<CommonDisplayData>();
        if (m_spell != null)
        {
            dataList.Add(new CommonDisplayData(m_spell));
        }
        return dataList;
    }

    public override object CreateProduct(StoreCreateParams a_params)
    {
        Init();

        if (a_params.Quantity <= 0)
        {
            return null;
        }

        if (m_spell == null)
        {
            return null;
        }

        // Refund runs before Cast on the same asset, and the spell is cast once whatever the
        // requested quantity, as long as it is positive.
        m_spell.Refund();
        m_spell.Cast();
        return m_spell;
    }

    public override Factory.ValidateStatus Validate()
    {
        return Factory.ValidateStatus.OK;
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        if (m_spell == null)
        {
            // With no loaded spell the saved TID becomes tid.NULL, so the spell must be loaded
            // before serialization for its TID to be kept.
            m_spellTID = tid.NULL;
            return;
        }
        m_spellTID = (uint)m_spell.TID;
    }

    private void Init()
    {
        if (m_spell != null) { return; }
        // Runs on every Init until a spell is cached; if the cache returns null, the next call
        // tries again.
        OnAfterDeserialize();
        if (m_spellTID == tid.NULL)
        {
            m_spell = null;
            return;
        }
        m_spell = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpellAsset>((int)m_spellTID, 1, AssetCacher.FlushMethod.Remove);
    }
}
