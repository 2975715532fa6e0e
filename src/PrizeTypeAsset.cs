/*
 * Serialized item asset that tags a prize with a PrizeType category, which defaults to Gold, plus
 * one extra string field.
 */
using System;
using Platform;
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_SAVE), Serializable]
public class PrizeTypeAsset : ItemAsset
{
    public enum PrizeType
    {

        Gold,

        Gems,

        PrizeEvent,

        Loot,

        Essence,

        None
    }

    [SerializeField]
    public PrizeTypeAsset.PrizeType Type;

    [SerializeField]
    public string ETLImportantString;

    public PrizeTypeAsset()
    {
    }
}
