/*
 * Finds a tutorial target inside the spirit display whose template UID matches the saved
 * m_spiritTemplateID. It returns the first descendant named m_UIElementName, or null when nothing
 * matches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SpiritPanelUITutorialState : UITutorialState {
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_spiritTemplateID;

    public override GameObject FindUIElement(Transform[] a_uiElements) {
        foreach (var uiElement in a_uiElements) {
            var spiritDisplay = uiElement.GetComponent<SpiritDisplay>();
            if (spiritDisplay == null) {
                continue;
            }

            SpiritTemplateAsset spiritAsset = spiritDisplay.SpiritTemplate;
            if (spiritAsset == null) {
                continue;
            }

            if ((int)spiritAsset.UID != m_spiritTemplateID) {
                continue;
            }

            if (!uiElement.gameObject) {
                continue;
            }

            // The search includes inactive children and the element itself. If the matching
            // display has no such child, the search moves on to the next element.
            Transform[] nestedChildrenTransform = uiElement.GetComponentsInChildren<Transform>(true);
            foreach (Transform childTransform in nestedChildrenTransform) {
                if (childTransform.gameObject.name != m_UIElementName) {
                    continue;
                }

                return childTransform.gameObject;
            }
        }
        return null;
    }
}
