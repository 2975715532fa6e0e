using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon of an item thrown into the cauldron: it shows the item's sprite, flies from where the
/// item was to the cauldron in MoveTime seconds and then goes away.
/// </summary>
public class CauldronItemTossIcon : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Seconds the icon takes to reach the cauldron.")]
    private float m_moveTime = 0.75f;

    [SerializeField]
    [Tooltip("Shows the item's sprite.")]
    private Image m_image = null;

    public float MoveTime { get { return m_moveTime; } }

    public void Initialize(Sprite a_sprite, Vector3 a_startPosition, Vector3 a_endPosition)
    {
        if (m_image != null)
        {
            m_image.sprite = a_sprite;
        }
        transform.position = a_startPosition;
        StartCoroutine(MoveCR(a_startPosition, a_endPosition));
    }

    private IEnumerator MoveCR(Vector3 a_startPosition, Vector3 a_endPosition)
    {
        float elapsed = 0f;
        while (elapsed < m_moveTime)
        {
            transform.position = Vector3.Lerp(a_startPosition, a_endPosition, elapsed / m_moveTime);
            yield return null;
            elapsed += Time.deltaTime;
        }
        transform.position = a_endPosition;
        Destroy(gameObject);
    }
}
