/*
 * One row of the credits list, showing a heading, a contributor line or an image. Each setter
 * decides which of the two text fields is active, so a row shows at most one kind of text.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

public class CreditDisplayPanel : MonoBehaviour
{
    [SerializeField]
    private Text m_TitleTextField;
    [SerializeField]
    private Text m_ContributorTextField;

    public void SetContributor(string a_nameandtitle)
    {
        // Heading and contributor rows use separate text fields, and only one is left active.
        m_TitleTextField.gameObject.SetActive(false);
        m_ContributorTextField.gameObject.SetActive(true);

        m_ContributorTextField.text = a_nameandtitle;
    }
    
    public void SetHeading(string a_Heading)
    {
        m_TitleTextField.gameObject.SetActive(true);
        m_ContributorTextField.gameObject.SetActive(false);

        m_TitleTextField.text = a_Heading;
    }

    public void SetImage(Sprite a_src)
    {
        // Requires an Image component on this same GameObject.
        Image image = gameObject.GetComponent<Image>();

		image.type = Image.Type.Simple;
        image.preserveAspect = true;
        // Forces full opacity while keeping the Image's existing tint.
        image.color = new Color(image.color.r, image.color.g,image.color.b, 1.0f);

        image.sprite = a_src;
        // Both texts are cleared but their active states are left as they were, so an image row
        // shows no text.
        m_TitleTextField.text = string.Empty;
        m_ContributorTextField.text = string.Empty;
    }
}
