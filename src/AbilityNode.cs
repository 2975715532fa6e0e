using System;
using UnityEngine;

/// <summary>
/// A spot in the combat scene where a hero running an ability, or the pet, is placed. Hero and Pet
/// tell who holds the spot.
/// </summary>
[Serializable]
public class AbilityNode
{
    [SerializeField]
    private Vector3 m_position;

    [SerializeField]
    private Vector3 m_rotation;

    public Vector3 Position
    {
        get { return m_position; }
    }

    public Vector3 Rotation
    {
        get { return m_rotation; }
    }

    public HeroInstance Hero { get; set; }

    public PetInstance Pet { get; set; }
}
