/*
 * Heading row in the tracked stats list; TrackedStatsDisplay instantiates it and sets its title
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrackedStatsCategoryDisplayPanel : MonoBehaviour
{
    [SerializeField] private Text m_CategoryTitle;

    public void SetTitle(string a_categorytitle)
    {
        m_CategoryTitle.text = a_categorytitle;
    }
}
