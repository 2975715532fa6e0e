/*
 * Data that describes tutorial containers and the UI elements each tutorial locks, with the lookup
 * that applies those locks. UITutorialStateList resolves each UITutorialState against the canvas
 * transforms gathered by the tutorial manager. It enables or disables the matching
 * TutorialUIObjectBehavior depending on whether the unlocking tutorial is complete.
 * HeroPanelUITutorialState narrows the lookup to a named child of the panel that shows a given
 * hero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using UnityEngine.UI;
using Instruction;

[Serializable]
public class TutorialDataObject : TemplateObject
{
	public List<EverClickerPopupSequenceContainer> TutorialObjects = new List<EverClickerPopupSequenceContainer>();
	public List<UITutorialStateList> UITutorialStateLists = new List<UITutorialStateList>();
}

[Serializable]
public class UITutorialStateList
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	[Tooltip("Associated Tutorial ID that unlocks this UI element.")]
	public int UnlockingTutorialID = 0;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList m_uiTutorialStateList = new SerializedList(typeof(UITutorialState));

	/// <summary>
	/// Returns the list at once; entries are appended as the enumerator is stepped, one state per
	/// step, so its contents depend on how far Runnable has run it.
	/// </summary>
	public virtual List<GameObject> CollectUIElements(Transform[] a_transformArr)
	{
		List<GameObject> uiElements = new List<GameObject>();
		
		Runnable.Run(CollectUIElementsAsync(a_transformArr, uiElements), "CollectUIElementsAsync");

		return uiElements;
	}

	IEnumerator CollectUIElementsAsync(Transform[] a_transformArr, List<GameObject> uiElements)
	{
		// Completion is read once, at the start, and applied to every entry.
		bool tutorialComplete = TutorialManager.Instance.IsTutorialComplete(UnlockingTutorialID);

		foreach (UITutorialState entry in m_uiTutorialStateList)
		{
			GameObject uiObj = entry.FindUIElement(a_transformArr);
			if (uiObj)
			{
				var tutUIBeh = (uiObj.GetComponent<TutorialUIObjectBehavior>());
				// Behaviors of disabled tutorials are left unchanged, but their objects are still
				// added to the returned list.
				if (tutUIBeh && !EverClickerTutorialManager.Instance.IsDisabled(UnlockingTutorialID))
				{
					if (tutorialComplete)
                    {
						tutUIBeh.Enable(false);
                    }
                    else
                    {
						tutUIBeh.Disable(entry);
                    }
				}
				
				uiElements.Add(uiObj);
			}
			yield return null;
		}
	}
}

[Serializable]
public class UITutorialState
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public TutorialObjUIState State;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_UIElementName;

	/// <summary>
	/// Returns the first transform whose name matches exactly, or null when none does.
	/// </summary>
	public virtual GameObject FindUIElement(Transform[] a_uiElements)
	{
		foreach (Transform child in a_uiElements)
		{
			if (child.name == m_UIElementName)
			{
				return child.gameObject;
			}
		}
		return null;
	}
}

[Serializable]
public class HeroPanelUITutorialState : UITutorialState
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_heroTemplateID;

	/// <summary>
	/// Only considers transforms with a HeroPanel showing a hero of m_heroTemplateID, then searches
	/// that panel's children, inactive ones included, for the element name; the first match wins.
	/// </summary>
	public override GameObject FindUIElement(Transform[] a_uiElements)
	{
		foreach (Transform child in a_uiElements)
		{
			HeroPanel panel = child.GetComponent<HeroPanel>();
            if (panel == null) { continue; }
			HeroInstance heroInstance = panel.Hero;
			if (heroInstance == null) { continue; }
			if (heroInstance.HeroTemplate.HeroID != m_heroTemplateID) { continue; }
			if (!child.gameObject) { continue; }
			Transform[] childTransforms = child.GetComponentsInChildren<Transform>(true);
			foreach (Transform childTransform in childTransforms)
			{
				if (childTransform.gameObject.name == m_UIElementName)
				{
					return childTransform.gameObject;
				}
			}
		}
		return null;
	}
}
