/*
 * Shows one of two GameObjects to mirror a Toggle's state. It syncs once in Start and then on
 * every value change.
 */
using UnityEngine;
using UnityEngine.UI;
public class ToggleImageSwitcher : MonoBehaviour {
    public GameObject m_OnGraphicSprite;
    public GameObject m_OffGraphicSprite;
    public Toggle m_Toggle;

    public void Start() {
        if (m_Toggle != null) {
            // The current state is applied before subscribing, so the graphics match even if the
            // toggle never changes.
            onToggleStateChange(m_Toggle.isOn);
            m_Toggle.onValueChanged.AddListener(onToggleStateChange);
        }
    }
    public void onToggleStateChange(bool value) {
        // Both graphics must be assigned; if either is missing, neither one is touched.
        if (m_OnGraphicSprite != null && m_OffGraphicSprite != null) {
            m_OnGraphicSprite.gameObject.SetActive(value);
            m_OffGraphicSprite.gameObject.SetActive(!value);
        }
    }

}
