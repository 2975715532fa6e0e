/*
 * Shows a menu-level badge while the sliding menu is closed and any of its child icon alerts is
 * showing. Opening the menu hides the badge, and closing it re-checks the children. Child alerts
 * push their changes through OnAlertActive, so the badge updates without polling.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuAlertControl : MonoBehaviour
{
    #region Editor Variables
    [SerializeField]
    private List<IconAlertControl> m_childAlerts = new List<IconAlertControl>();
    [SerializeField]
    private SlidingMenu m_menu;
    [SerializeField]
    private GameObject m_menuAlert;
    #endregion

    private void Start()
    {
        m_menu.OnMenuClose += OnMenuClose;
        m_menu.OnMenuOpen += OnMenuOpen;

        foreach (IconAlertControl a_alert in m_childAlerts)
        {
            if (a_alert != null)
            {
                a_alert.OnAlertActive += OnChildAlertActiveHandler;
            }
        }

        // Sets the starting badge from the children's current state, regardless of whether the
        // menu is open.
        OnMenuClose();
    }

    private void OnDestroy()
    {
        foreach (IconAlertControl a_alert in m_childAlerts)
        {
            if (a_alert != null)
            {
                a_alert.OnAlertActive -= OnChildAlertActiveHandler;
            }
        }
    }

    /// <summary>
    /// Public re-sync for callers that change child alerts outside the events.
    /// </summary>
    public void UpdateMenuAlert()
    {
        if (m_menu.IsOpen)
        {
            OnMenuOpen();
        }
        else
        {
            OnMenuClose();
        }
    }

    private void OnMenuOpen()
    {
        m_menuAlert.SetActive(false);
    }

    private void OnMenuClose()
    {
        m_menuAlert.SetActive
        (
            m_childAlerts.Find
            (
                (IconAlertControl alert) => alert != null && alert.IsAlertActive
            ) != null
        );
    }

    private void OnChildAlertActiveHandler(bool a_active)
    {
        // A newly shown child turns the badge on at once, without checking whether the menu is
        // open. A hidden child instead triggers a re-scan, because other children may still be
        // active.
        if (a_active)
        {
            m_menuAlert.SetActive(true);
        }
        else
        {
            OnMenuClose();
        }
    }
}
