/*
 * One ingredient slot on a spell card, showing the item icon, an owned/required count and a
 * tap-to-open popup. Initialize reparents the pooled object, resets its scale and sets the icon,
 * keeping the count hidden until SetAvailable fills it. Click creates an ExpandingPopup under the
 * feast hall screen, and that popup is hidden when this control is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpellComponentControl : MonoBehaviour {
    [SerializeField]private Image m_icon;
    [SerializeField]private Text m_itemCountText;
    private ExpandingPopup m_popup;
    private ItemAsset m_item;
    private SpellAsset m_spell;

    private void OnDisable() {
        if (m_popup) {
            m_popup.Hide();
        }
    }

    public void Initialize(Transform a_parent, ItemAsset a_item, SpellAsset a_spell) {
        m_spell = a_spell;

        m_item = a_item;

        // setup parent
        transform.SetParent(a_parent);
        transform.localScale = new Vector3(1f, 1f, 1f);

        // icon
        if (m_icon != null && m_item != null) {
            var icon = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(m_item.IconTID);
            if (icon != null) {
                m_icon.sprite = icon.UISprite;
            }
        }

        if (m_itemCountText != null) {
            m_itemCountText.gameObject.SetActive(false);
        }
    }

    public void SetAvailable(bool a_isAvailable, int a_quantity, int a_required = 1) {
        // icon
        if (m_icon != null) {
            // Missing ingredients are tinted to half brightness grey; available ones use full
            // white.
            m_icon.color = !a_isAvailable ? new Color(0.5f, 0.5f, 0.5f) : new Color(1f, 1f, 1f);
        }

        // item count
        if (m_itemCountText != null) {
            m_itemCountText.text = a_quantity + "/" + a_required;
            // A required amount of zero hides the count entirely.
            m_itemCountText.gameObject.SetActive(a_required > 0);
        }
    }

    public void Click() {
        m_popup = ExpandingPopup.Create(FeastHallScreen.Instance.gameObject.transform);

        if (m_popup != null && m_item != null) {
            m_popup.Spell = m_spell;
            m_popup.Item = m_item;
            m_popup.Show(true);
        }
    }
}
