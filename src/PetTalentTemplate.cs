/*
 * Base for pet talents. Each frame, Update compares IsActive with IsValidCombat and calls
 * ActivateTalent or DeactivateTalent to make them match. Subclasses override those two methods and
 * call the base versions, which are the only place IsActive changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Platform;
using Platform.Utility;
using L10N;

[Serializable]
public class PetTalentTemplate : MonoBehaviour
{
    private const string SUBSYSTEM = "PetTalentTemplate";

    [SerializeField]
    private ValidCombatType m_validCombatType;

    [SerializeField]
    public int m_initialLevel = 1;

    private bool m_isActive = false;

    /// <summary>
    /// Returns the serialized m_initialLevel unchanged, so the level is whatever was set on the
    /// component.
    /// </summary>
    public int Level
    {
        get { return m_initialLevel; }
    }

    public bool IsActive { get { return m_isActive; } }

    protected bool IsValidCombat()
    {
        // Every defined ValidCombatType returns true; only a value outside the enum reaches the
        // false default.
        switch (m_validCombatType)
        {
            case ValidCombatType.All:
                {
                    return true;
                }
            case ValidCombatType.Boss:
                {
                    return true;
                }
            case ValidCombatType.NonBoss:
                {
                    return true;
                }
            case ValidCombatType.TimeGate:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }
    
    protected void Update()
    {
        if (!IsActive && IsValidCombat())
        {
            ActivateTalent();
        }
        else if (IsActive && !IsValidCombat())
        {
            DeactivateTalent();
        }
    }

    /// <summary>
    /// Overrides must reach this call to set the flag; an override that returns early leaves the
    /// talent inactive, and Update calls it again.
    /// </summary>
    protected virtual void ActivateTalent()
    {
        m_isActive = true;
    }

    protected virtual void DeactivateTalent()
    {
        m_isActive = false;
    }

    public virtual string GetDescriptionValue()
    {
        return String.Empty;
    }

    public enum ValidCombatType
    {
        All,
        NonBoss,
        Boss,
        TimeGate
    }
}
