using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the parts of an object (effects, particles) that can be turned off together, leaving the
/// rest of it running.
/// </summary>
public class GameObjectEnabler : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The objects Disable turns off.")]
    private List<GameObject> m_gameObjects = new List<GameObject>();

    public void Disable()
    {
        foreach (GameObject controlled in m_gameObjects)
        {
            if (controlled != null)
            {
                controlled.SetActive(false);
            }
        }
    }
}
