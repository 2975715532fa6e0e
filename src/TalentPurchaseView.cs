/*
 * Shows a hero's current talent (icon, name, description, cost) and enables the buy button only
 * while gold covers the cost. DisplayTalentPanel stores the hero panel and fills the view.
 * Purchase buys through that panel, then refills the view with the next talent or hides it. While
 * the view is enabled, gold changes are queued and applied to the button one frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TalentPurchaseView : MonoBehaviour
{
    [SerializeField]
    protected Image m_icon;
    [SerializeField]
    protected Text m_name;
    [SerializeField]
    protected Text m_description;
    [SerializeField]
    protected Text m_cost;

    [SerializeField] 
    protected Image m_buttonBackground;
    [SerializeField]
    protected Button m_button;
    [SerializeField]
    protected Material m_activeMaterial;
    [SerializeField]
    protected Material m_inactiveMaterial;

    private HeroPanel m_heroPanel;

    private Coroutine m_goldUpdatedCR;
    /// <summary>
    /// Latest gold value from the change event; the deferred refresh reads it, so only the last
    /// value before it runs counts.
    /// </summary>
    private BigInteger m_newGoldValue;

	private void OnEnable()
	{
		GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent += GoldValueChangedHandler;
	}

    private void OnDisable()
    {
		GlobalStats.CurrentGold.Stat.OnStatValueChangedEvent -= GoldValueChangedHandler;
    }

	public void DisplayTalentPanel(HeroPanel a_heroPanel)
	{
		m_heroPanel = a_heroPanel;
		// Activating first runs OnEnable, so gold updates are subscribed before the view is
		// filled.
		gameObject.SetActive(true);
		SetCurrentTalent();

		if (GameScreen.Instance != null && GameScreen.Instance.IsFullScreen)
		{
			GameScreen.Instance.OnFullScreenToggle();
		}
    }

    public void CloseButtonClickedHandler()
    {
        Hide();
    }

	protected void GoldValueChangedHandler(BigInteger a_previousValue, BigInteger a_newValue)
	{
		m_newGoldValue = a_newValue;
		StartGoldUpdateCR();
	}

	private void StartGoldUpdateCR()
	{
		// Only one refresh is queued at a time: if gold changes to 100, 150 and 200 within one
		// frame, a single refresh runs with 200.
		if (m_goldUpdatedCR == null)
		{
			m_goldUpdatedCR = Runnable.Run(GoldUpdateCR(), "GoldUpdateCR");
		}
	}

	private IEnumerator GoldUpdateCR()
	{
		yield return null;
		UpdateButtonState(m_newGoldValue);
		m_goldUpdatedCR = null;
	}

	private void Hide()
	{
		m_heroPanel = null;
		gameObject.SetActive(false);
		Game.PlaySoundByName("NewTalent_Close");
	}

	private void SetCurrentTalent()
	{
		HeroTalentInstance _talent = m_heroPanel.Hero.CurrentTalent();
		// A talent whose level is above the hero's is not offered yet, e.g. talent level 10 with
		// hero level 8 hides the panel.
		if (_talent == null || _talent.TalentAsset.Level > m_heroPanel.Hero.HeroLevel)
		{
			Hide();
		}
		else
		{
			SpriteDisplayData _spriteDisplayData = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(_talent.TalentAsset.TalentIconTID);
			if (_spriteDisplayData != null)
			{
				m_icon.sprite = _spriteDisplayData.UISprite;
			}
			m_name.text = _talent.TalentAsset.TalentName.Text;
			m_cost.text = _talent.CostAsString();
			m_description.text = _talent.TalentAsset.GetTalentDescription();

            UpdateButtonState((BigInteger)GlobalStats.CurrentGold);
		}
    }

    private void UpdateButtonState(BigInteger a_amount)
    {
		HeroTalentInstance _talent = null;

		// Both the panel and Hero are checked here. The deferred refresh
		// may run after Hide has cleared the panel.
		if (m_heroPanel != null && m_heroPanel.Hero != null)
		{
            _talent = m_heroPanel.Hero.CurrentTalent();
		}

        // Equal gold is enough: with cost 500, 500 gold enables the button and 499 does not.
        if (_talent != null && a_amount >= _talent.Cost())
        {
            m_buttonBackground.material = m_activeMaterial;
            m_button.interactable = true;
        }
        else
        {
            m_buttonBackground.material = m_inactiveMaterial;
            m_button.interactable = false;
        }
    }

	public void Purchase()
	{
		if (m_heroPanel == null)
		{
			return;
		}

		if (m_heroPanel.PurchaseTalent())
		{
			// Refills the view with the hero's next talent, or hides it if none is available.
			SetCurrentTalent();
		}
	}
}
