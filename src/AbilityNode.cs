using System;
using UnityEngine;

/// <summary>
/// A spot in the combat scene where a hero running an ability, or the pet, is placed. Hero and Pet
/// tell who holds the spot; a hero holds it only while its ability action runs there.
/// </summary>
[Serializable]
public class AbilityNode
{
    [SerializeField]
    private Vector3 m_position;

    [SerializeField]
    private Vector3 m_rotation;

    private HeroInstance m_hero;

    public Vector3 Position
    {
        get { return m_position; }
    }

    public Vector3 Rotation
    {
        get { return m_rotation; }
    }

    public HeroInstance Hero
    {
        get { return (m_hero != null && m_hero.HeroAbility != null && m_hero.HeroAbility.HasActiveContext) ? m_hero : null; }
        set { m_hero = value; }
    }

    public PetInstance Pet { get; set; }
}
