/*
 * Holds the saved pet state: the active pet id, the last owned pet id, and lists of owned and
 * temporary pet ids. Opt-in JSON serialization means only fields marked JsonProperty are written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Platform;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
[JsonObject(MemberSerialization.OptIn)]
public class PetPersistData : PersistDataHooks
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    [SerializeField]
    private int m_activePetTID;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    [SerializeField]
    private int m_lastOwnedPetTID;

    /// <summary>
    /// List of pets that are owned.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    [SerializeField]
    private List<int> m_ownedPets = new List<int>();

    /// <summary>
    /// Both lists start empty, so a newly built object never exposes a null list.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    [SerializeField]
    private List<int> m_temporaryPets = new List<int>();

    /// <summary>
    /// Returns the stored list itself, so callers add and remove ids directly on the saved state,
    /// with no duplicate check here.
    /// </summary>
    public List<int> OwnedPets
    {
        get
        {
            return m_ownedPets;
        }
    }
    public List<int> TemporaryPets
    {
        get
        {
            return m_temporaryPets;
        }
    }
    /// <summary>
    /// The setter has no validation, so any id is stored as given.
    /// </summary>
    public int ActivePetTID
    {
        get
        {
            return m_activePetTID;
        }
        set
        {
            m_activePetTID = value;
        }
    }

    public int LastOwnedPetTID
    {
        get
        {
            return m_lastOwnedPetTID;
        }
        set
        {
            m_lastOwnedPetTID = value;
        }
    }

    public override PersistDataHooks Clear()
    {

        return this;
    }
}
