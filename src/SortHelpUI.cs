/*
 * Shows a one-time sort help panel that hides itself for good once clicked, keeping that choice in
 * a saved SortHelpPersistData.
 */
using UnityEngine;
using System;

/// <summary>
/// Sort help persist data.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class SortHelpPersistData
{
    // Fields

    [SerializeField]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    private bool m_showSortHelp = true;

    // Properties

    public bool ShowSortHelp
    {
        get { return m_showSortHelp; }
        set { m_showSortHelp = value; }
    }
}

/// <summary>
/// Sort help UI.
/// </summary>
public class SortHelpUI : MonoBehaviour
{
    private SortHelpPersistData m_sortPersistData = null;

    // Properties

    public SortHelpPersistData SortPersistData
    {
        get
        {
            // Loaded on first use; when no PersistenceManager exists the field stays null and the
            // next read tries again.
            if (m_sortPersistData == null)
            {
                LoadFromPersistence();
            }

            return m_sortPersistData;
        }
    }

    private void Start()
    {
        // Hidden at start once the player has dismissed it before.
        if (!SortPersistData.ShowSortHelp)
        {
            gameObject.SetActive(false);
        }
    }

    // Input methods

    public void OnClicked()
    {
        // The flag is set before saving so the stored object holds the dismissal.
        SortPersistData.ShowSortHelp = false;
        WriteToPersistence();
        gameObject.SetActive(false);
    }

    // Persistence methods

    public void WriteToPersistence()
    {
        // Without a PersistenceManager nothing is saved.
        if (Singleton<PersistenceManager>.HasInstance)
        {
            Singleton<PersistenceManager>.Instance().SaveObject(SortPersistData);
        }
    }

    public void LoadFromPersistence()
    {
        if (Singleton<PersistenceManager>.HasInstance)
        {
            m_sortPersistData = Singleton<PersistenceManager>.Instance().GetObject<SortHelpPersistData>();
        }
    }
}
