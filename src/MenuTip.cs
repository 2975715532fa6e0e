/*
 * Shows a tip panel: Create instantiates it from a template, attaches it under a parent and
 * activates it, the Title and Instructions setters fill its text fields, and Hide deactivates and
 * destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTip : MonoBehaviour {
    private const int MENU_TIP_TID = 564713789;

    [SerializeField]
    private Text m_Title;
    [SerializeField]
    private Text m_Instructions;

    public string Title { set { m_Title.text = value; } }
    public string Instructions { set { m_Instructions.text = value; } }

    public static MenuTip Create(Transform a_parent)
    {
        MenuTip tip = AssetFactory.Instance().InstantiateComponent<MenuTip>(MENU_TIP_TID);

        // With no parent or no created tip, the tip is returned unparented and unactivated.
        if (a_parent && tip)
        {
            EverUIUtils.SetParent(tip.gameObject.GetComponent<RectTransform>(), a_parent);

            if (!tip.gameObject.activeInHierarchy)
            {
                tip.gameObject.SetActive(true);
            }
        }

        return tip;
    }

    public void Hide()
    {
        if (gameObject != null)
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }

            Destroy(gameObject);
        }
    }
}
