/*
 * Fills an expanding detail panel with a name, description, flavor text and icon taken either from
 * an ItemAsset or from a PanelData. Set checks the argument's runtime type, tries ItemAsset before
 * PanelData, and ignores anything else, including null.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591

public class ExpandingItemPanel : ExpandingPanelBase
{
	/// <summary>
	/// Plain holder for panels not backed by an ItemAsset. A null field leaves the matching widget
	/// unchanged.
	/// </summary>
	public class PanelData
	{
		public LocalizationText m_name;
		public LocalizationText m_description;
		public LocalizationText m_flavorText;
		public Sprite m_icon;
	}

	[SerializeField]
	private LocalizedText m_name;
	[SerializeField]
	private LocalizedText m_description;
	[SerializeField]
	private LocalizedText m_flavortext;
	[SerializeField]
	private Image m_icon;

	public override void Set(object a_param)
	{
		ItemAsset item = a_param as ItemAsset;
		if (item != null)
		{
			SetItem(item);
			return;
		}
		PanelData panelData = a_param as PanelData;
		if (panelData != null)
		{
			SetPanel(panelData);
		}
	}

	/// <summary>
	/// A widget is updated only when both the widget and the item's value are present, so a missing
	/// value keeps the panel's previous content.
	/// </summary>
	private void SetItem(ItemAsset a_item)
	{
		if (a_item == null)
		{
			return;
		}

		if (m_name != null && a_item.LocalizationName != null)
		{
			m_name.m_text = a_item.LocalizationName;
			m_name.RefreshText();
		}
		if (m_description != null && a_item.LocalizationDescription != null)
		{
			m_description.m_text = a_item.LocalizationDescription;
			m_description.RefreshText();
		}
		if (m_flavortext != null && a_item.LocalizationFlavorText != null)
		{
			m_flavortext.m_text = a_item.LocalizationFlavorText;
			m_flavortext.RefreshText();
		}
		// The icon sprite is loaded through AssetCacher by TID. A null result leaves the current
		// sprite in place.
		if (m_icon != null && !tid.IsNull(a_item.IconTID))
		{
			SpriteDisplayData spriteData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(a_item.IconTID, 1, AssetCacher.FlushMethod.Remove);
			if (spriteData != null)
			{
				m_icon.sprite = spriteData.UISprite;
			}
		}
	}

	private void SetPanel(PanelData a_panelData)
	{
		if (a_panelData == null)
		{
			return;
		}
		if (m_name != null && a_panelData.m_name != null)
		{
			m_name.m_text = a_panelData.m_name;
			m_name.RefreshText();
		}
		if (m_description != null && a_panelData.m_description != null)
		{
			m_description.m_text = a_panelData.m_description;
			m_description.RefreshText();
		}
		if (m_flavortext != null && a_panelData.m_flavorText != null)
		{
			m_flavortext.m_text = a_panelData.m_flavorText;
			m_flavortext.RefreshText();
		}
		if (m_icon != null && a_panelData.m_icon != null)
		{
			m_icon.sprite = a_panelData.m_icon;
		}
	}
}
