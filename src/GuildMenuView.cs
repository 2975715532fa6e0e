/*
 * Base for views shown inside the guild menu. Initialize records the owning menu and sets
 * Initialized, which GuildMenuUI checks so that each view is initialized only once.
 */
using UnityEngine;

public abstract class GuildMenuView : MonoBehaviour
{
    #region member
    protected GuildMenuUI m_menuUI;
    protected bool m_initialized = false;
    #endregion

    #region Properties
    public bool Initialized
    {
        get { return m_initialized; }
    }
    #endregion
    
    /// <summary>
    /// Overrides should call this base method; otherwise Initialized stays false and the view is
    /// initialized again on every selection.
    /// </summary>
    public virtual void Initialize(GuildMenuUI a_menuUI)
    {
        m_menuUI = a_menuUI;

        m_initialized = true;
    }

    public virtual void Refresh()
    {
    }
}
