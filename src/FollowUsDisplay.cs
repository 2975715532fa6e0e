/*
 * Shows a window with social-link buttons for three networks and grants a gem reward the first
 * time each one is followed. Create instantiates the window from a template, fills each reward
 * amount into its label, hides the award visuals of links already followed, and parents the
 * window. Each follow button starts a coroutine that waits m_openAfterTime, opens the link, and
 * grants gems only if that network's follow stat is still zero. It then destroys the window. The
 * back-button event, registered in Start and removed in OnDestroy, also closes the window.
 */
using UnityEngine;
using System.Collections;
using Platform;
using Platform.Utility;
using Platform.Logging;
using Accounting;

public class FollowUsDisplay : MonoBehaviour
{
    #region statics

    private const string SUBSYSTEM = "FollowUsDisplay";
    private const int FOLLOW_US_TID = 1899224208;

    #endregion

    #region public members

    public GameObject m_fbAwardVisual;
    public GameObject m_twAwardVisual;
    public GameObject m_ecAwardVisual;

    public LocalizedText m_fbAwardTextField;
    public LocalizedText m_twAwardTextField;
    public LocalizedText m_ecAwardTextField;

    #endregion

    #region private members

    /// <summary>
    /// A non-null handle means that network's coroutine is pending. The follow methods use this to
    /// ignore repeated taps.
    /// </summary>
    private Coroutine m_fbOpenCR;
    private Coroutine m_twOpenCR;
    private Coroutine m_ecOpenCR;

    /// <summary>
    /// Delay in seconds before a link opens. At zero or less the link opens and the window closes
    /// within the tap's own call, because the coroutine runs to its end without yielding.
    /// </summary>
    public float m_openAfterTime = 1f;

    #endregion

    #region public methods

    public static FollowUsDisplay Create(Transform a_parent)
    {
        FollowUsDisplay fus = AssetFactory.Instance().InstantiateComponent<FollowUsDisplay>(FOLLOW_US_TID);

        // When instantiation fails, Create logs the template ID and returns null, so callers must
        // handle a null window.
        if(fus == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Unable to create FollowUs Window using - " + FOLLOW_US_TID);
            return null;
        }
        
        fus.m_ecAwardTextField.m_madLibs.AddArg("Amount", MonoSingleton<GameClient>.Instance.ClientConstants.m_everclickerSocialLinkRewardAmount);
        fus.m_twAwardTextField.m_madLibs.AddArg("Amount", MonoSingleton<GameClient>.Instance.ClientConstants.m_twitterSocialLinkRewardAmount);
        fus.m_fbAwardTextField.m_madLibs.AddArg("Amount", MonoSingleton<GameClient>.Instance.ClientConstants.m_facebookSocialLinkRewardAmount);

        // A follow stat above zero means that reward was already claimed, so its award visual is
        // hidden when it is showing.
        if((long)GlobalStats.FacebookSocialLinkFollowed > 0 && fus.m_fbAwardVisual != null && fus.m_fbAwardVisual.activeInHierarchy)
        {
            fus.m_fbAwardVisual.SetActive(false);
        }

        if((long)GlobalStats.TwitterSocialLinkFollowed > 0 &&fus.m_twAwardVisual != null && fus.m_twAwardVisual.activeInHierarchy)
        {
            fus.m_twAwardVisual.SetActive(false);
        }

        if((long)GlobalStats.EverclickerSocialLinkFollowed > 0 &&fus.m_ecAwardVisual != null && fus.m_ecAwardVisual.activeInHierarchy)
        {
            fus.m_ecAwardVisual.SetActive(false);
        }

        EverUIUtils.SetParent(fus.GetComponent<RectTransform>(), a_parent, -1, true);
        return fus;
    }

    public void OnFacebookFollow()
    {
        if(m_fbOpenCR == null)
        {
            m_fbOpenCR = StartCoroutine(OnFacebookFollowCR());
        }
    }

    private IEnumerator OnFacebookFollowCR()
    {
        if(m_openAfterTime > 0)
        {
            yield return new WaitForSeconds(m_openAfterTime);
        }

        Application.OpenURL(MonoSingleton<GameClient>.Instance.ClientConstants.m_facebookURL);

        // The gem reward is granted only while the stat is 0, and the stat is then raised to 1.
        // Later follows still open the link but grant nothing.
        if ((long)GlobalStats.FacebookSocialLinkFollowed == 0)
        {
            MonoSingleton<GameClient>.Instance.AddGems((BigInteger)MonoSingleton<GameClient>.Instance.ClientConstants.m_facebookSocialLinkRewardAmount, GameClient.CreatePurchaseInfo(Ledger.Reason.Reward, string.Empty));
            GlobalStats.FacebookSocialLinkFollowed.Add(1);

            if(m_fbAwardVisual != null && m_fbAwardVisual.activeInHierarchy)
            {
                m_fbAwardVisual.SetActive(false);
            }
        }

        // The handle is cleared before Exit. Destroying the window also stops any other network's
        // coroutine that is still waiting.
        m_fbOpenCR = null;
        Exit();
    }

    public void OnTwitterFollow()
    {
        if(m_twOpenCR == null)
        {
            m_twOpenCR = StartCoroutine(OnTwitterFollowCR());
        }
    }

    private IEnumerator OnTwitterFollowCR()
    {
        if(m_openAfterTime > 0)
        {
            yield return new WaitForSeconds(m_openAfterTime);
        }

        Application.OpenURL(MonoSingleton<GameClient>.Instance.ClientConstants.m_twitterURL);

        if ((long)GlobalStats.TwitterSocialLinkFollowed == 0)
        {
            MonoSingleton<GameClient>.Instance.AddGems((BigInteger)MonoSingleton<GameClient>.Instance.ClientConstants.m_twitterSocialLinkRewardAmount, GameClient.CreatePurchaseInfo(Ledger.Reason.Reward, string.Empty));
            GlobalStats.TwitterSocialLinkFollowed.Add(1);

            if(m_twAwardVisual != null && m_twAwardVisual.activeInHierarchy)
            {
                m_twAwardVisual.SetActive(false);
            }
        }

        m_twOpenCR = null;
        Exit();
    }

    public void OnEverClickerFollow()
    {
        if(m_ecOpenCR == null)
        {
            m_ecOpenCR = StartCoroutine(OnEverClickerFollowCR());
        }
    }

    private IEnumerator OnEverClickerFollowCR()
    {
        if(m_openAfterTime > 0)
        {
            yield return new WaitForSeconds(m_openAfterTime);
        }

        Application.OpenURL(MonoSingleton<GameClient>.Instance.ClientConstants.m_everclickerURL);

        if ((long)GlobalStats.EverclickerSocialLinkFollowed == 0)
        {
            MonoSingleton<GameClient>.Instance.AddGems((BigInteger)MonoSingleton<GameClient>.Instance.ClientConstants.m_everclickerSocialLinkRewardAmount, GameClient.CreatePurchaseInfo(Ledger.Reason.Reward, string.Empty));
            GlobalStats.EverclickerSocialLinkFollowed.Add(1);

            if(m_ecAwardVisual != null && m_ecAwardVisual.activeInHierarchy)
            {
                m_ecAwardVisual.SetActive(false);
            }
        }

        m_ecOpenCR = null;
        Exit();
    }

    public void Exit()
    {
        // Destroying the object triggers OnDestroy, which removes the back-button handler.
        Destroy(gameObject);
    }

    #endregion

    #region private methods

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Only events that carry BackButtonEventData get Complete set. The window closes in either
        // case.
        var backEvent = a_participant.GetDataByType<BackButtonEventData>();
        if (backEvent != null)
        {
            backEvent.Complete = true;
        }
        Exit();
    }

    #endregion

    #region MonoBehaviour Methods

    private void OnDestroy()
    {
		if (MonoSingleton<GameClient>.HasInstance)
		{
			// Pairs with the registration in Start so that the destroyed window no longer receives
			// back-button events.
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
    }

    private void Start()
    {
		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}
    }

    #endregion
}
