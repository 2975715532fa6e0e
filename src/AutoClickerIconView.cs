/*
 * Shows the current premium auto-click level as an icon: the level's data supplies the sprite and
 * the tooltip's CLICK_RATE argument, and a level with no data hides the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoClickerIconView : MonoBehaviour
{
	[SerializeField]
	protected Image m_icon;
	[SerializeField]
	protected TooltipControl m_toolTipControl;

	void Start()
	{
		GlobalStats.PremiumAutoClickLevel.Stat.OnStatValueChangedEvent += AutoClickerStatValueChangedHandler;
		UpdateDisplay(GlobalStats.PremiumAutoClickLevel.Get());
	}

	void OnDestroy()
	{
		GlobalStats.PremiumAutoClickLevel.Stat.OnStatValueChangedEvent -= AutoClickerStatValueChangedHandler;
	}

	void AutoClickerStatValueChangedHandler(long a_previousValue, long a_newValue)
	{
		UpdateDisplay(a_newValue);
	}

	void UpdateDisplay(long a_newValue)
	{
		var autoClickerData = Singleton<PremiumUpgrades>.Instance().GetAutoClickerLevel(a_newValue);

		if (autoClickerData == null)
		{
			// The subscription lives from Start to OnDestroy rather than OnEnable/OnDisable, so a
			// hidden icon still receives later level changes and can turn itself back on.
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			m_toolTipControl.ToolTipInfo.Madlibs.AddArg("CLICK_RATE", autoClickerData.Rate);

			SpriteDisplayData spriteData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(autoClickerData.IconTID);

			if (spriteData != null)
			{
				m_icon.sprite = spriteData.UISprite;
			}
		}
	}
}
