using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// StarRewardControl.
/// This class is used to control a GridStarPane which will receive a star sprite for each star awarded and an empty star sprite for each available star.
/// </summary>
public class StarRewardControl : MonoBehaviour
{
    [SerializeField]
    private GridLayoutGroup m_gridLayoutGroup;

    [SerializeField]
    private Sprite m_starFilledSprite;

    [SerializeField]
    private Sprite m_starEmptySprite;

    private readonly List<GameObject> m_icons = new List<GameObject>();

    /// <summary>
    /// Sets the progress.  Instantiates a number of new star objects in the GridLayoutGroup according to the parameters.
    /// </summary>
    /// <param name="a_amountEarned">The amount stars earned.</param>
    /// <param name="a_amountMax">The amount stars possible.</param>
    public void SetProgress(int a_amountEarned, int a_amountMax)
    {
        if(m_gridLayoutGroup == null)
        {
            return;
        }

        // Clear the current star objects
        foreach(GameObject go in m_icons)
        {
            // Existing stars are destroyed first so repeated calls rebuild the row instead of
            // appending to it.
            GameObject.Destroy(go);
        }
        m_icons.Clear();

        // Pad the rewarded amount to be between 0 and max possible
        if(a_amountEarned < 0)
        {
            a_amountEarned = 0;
        }

        // Earned is clamped to max before max itself is clamped, so a negative max leaves earned
        // at that negative value; the loop then draws nothing either way.
        if (a_amountEarned > a_amountMax)
        {
            a_amountEarned = a_amountMax;
        }

        if (a_amountMax < 0)
        {
            a_amountMax = 0;
        }

        // If there are only a small amount to display we should show them in one row, if there are more than 5 then we display them in two rows
        // This only works if we're dealing with 5 or fewer OR 6 to 10 stars.  A maximum of 10 is acceptable.
        if (m_gridLayoutGroup)
        {
            // Above 5 stars the grid is forced to two rows, so 6 to 10 stars split into rows of 3
            // to 5; more than 10 makes rows longer than 5.
            if (a_amountMax > 5)
            {
                m_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                m_gridLayoutGroup.constraintCount = 2;
            }
            else
            {
                m_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.Flexible;
            }
        }

        for(int i = 0; i < a_amountMax; i++)
        {
            // Instantiate the game object with an Image component attached
            GameObject star = new GameObject();
            Image image = star.AddComponent<Image>();

            // Using the current iterator determine whether we display a star or an empty star object and generate properly
            image.sprite = (i < a_amountEarned) ? m_starFilledSprite : m_starEmptySprite;

            // Starting at the grid's position before parenting keeps the new star near the grid
            // until the layout places it.
            star.transform.position = m_gridLayoutGroup.transform.position;
            star.transform.SetParent(m_gridLayoutGroup.transform);
            m_icons.Add(star);
        }
    }

    /// <summary>
    /// Destroy the children objects
    /// </summary>
    private void OnDestroy()
    {
        // Stars are tracked in m_icons and destroyed explicitly here as well.
        foreach (GameObject go in m_icons)
        {
            Destroy(go);
        }
    }
}
