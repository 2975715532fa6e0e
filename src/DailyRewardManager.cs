/*
 * Runs the daily reward flow as a small state machine. IDLE goes to CHECK on a check request,
 * CHECK goes to SHOW_UI or DONE, SHOW_UI goes to DONE, and DONE returns to IDLE. A check requests
 * the chosen rewards from DailyRewardClient, then the schedule, and builds one display entry per
 * ladder day. SHOW_UI instantiates the popup; closing it grants the rewards and opens an item pack
 * popup, and closing that ends the flow. Fields carry data between these asynchronous callbacks,
 * and the CSR flag lets a chosen day be shown even when no rewards were returned.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;
using Platform;
using Logger = Platform.Logging.Logger;

public class DailyRewardManager : Singleton<DailyRewardManager>
{
    public class RewardDisplayData
    {
        /// <summary>
        /// Holds the display data for one ladder day and whether that day's real reward should be
        /// hidden behind a mystery image.
        /// </summary>
        public CommonDisplayData m_displayData;
        public bool m_useMysteryImage;
    }

    public event System.Action OnUIClosed;

    private enum Keys
    {
        IDLE,
        CHECK,
        SHOW_UI,
        DONE
    }

    private enum Events
    {
        CHECK,
        SUCCESS,
        FAILURE
    }

    private class SM : StateMachine<Events, Keys>
    {
    }

    private SM m_sm = new SM();
    /// <summary>
    /// One entry per ladder day, in day order starting at day 1.
    /// </summary>
    private List<RewardDisplayData> m_ladder;
    private List<DailyReward> m_chosen;
    private List<CommonDisplayData> m_created = null;
    private int m_day;
    private bool m_csr;
    private int m_csrDay;
    private DailyRewardDisplay m_display;
    private bool m_showingLoadingAnimation;
    private ItemAsset m_itemData = null;
    private ItemPackCreateData m_itemPackData = null;

    private static string SUBSYSTEM = "DailyRewards";

    public DailyRewardManager() : base()
    {
        ConfigureStateMachine();
    }

    public void Initialize()
    {
        DailyRewardClient.Instance().Initialize();
    }

    public void CheckForRewards( bool a_csr = false, int a_csrDay = 0 )
    {
        m_csr = a_csr;
        m_csrDay = a_csrDay;
        // The flags are stored before posting so CheckforRewards and the response callbacks read
        // them. CHECK has a transition only from IDLE and DONE.
        m_sm.Post(Events.CHECK, null, true);
    }

    public void ClosePopUp()
    {
        if ( m_display != null )
            m_display.Hide();
        if( RandomItemPackPopUp.Instance() != null )
            RandomItemPackPopUp.Destroy();
    }

    public bool IsCheckingForRewards()
    {
        // Any state other than IDLE, including DONE, counts as still checking.
        return !m_sm.IsInState(Keys.IDLE);
    }

    void ConfigureStateMachine()
    {
        m_sm.LoggingKey = SUBSYSTEM;

        m_sm.Add(new StateMachine<Events, Keys>.State(Keys.IDLE)
        {
            { Events.CHECK, Keys.CHECK }
        });
        // CheckforRewards, OnShowUI and OnDone are attached to their states. Each ends the step by
        // posting SUCCESS or FAILURE, either directly or through a later callback.
        m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.CHECK, CheckforRewards, null)
        {
            { Events.SUCCESS, Keys.SHOW_UI },
            { Events.FAILURE, Keys.DONE }
        });
        m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.SHOW_UI, OnShowUI, null)
        {
            { Events.SUCCESS, Keys.DONE }
        });
        m_sm.Add(new StateMachine<Events, Keys>.Delegates(Keys.DONE, OnDone, null)
        {
            { Events.SUCCESS, Keys.IDLE },
            { Events.CHECK, Keys.CHECK }
        });
        m_sm.SetState(Keys.IDLE);
    }

    void CheckforRewards()
    {
        m_chosen = null;
        m_created = null;

        ShowLoadingAnimation();

        if (GameScreen.Instance == null)
        {
            Logger.LogError(SUBSYSTEM, "GameScreen.Instance was null!");
            m_sm.Post(Events.FAILURE, null, true);
            return;
        }

        // The answer arrives in GetRewardsResponse, which then requests the schedule.
        DailyRewardClient.Instance().GetDailyRewards(GetRewardsResponse, true, 1, false);
    }

    void GetRewardsScheduleResponse( bool a_success, DailyRewardClient.Schedule a_schedule )
    {
        // Fails when the request failed, the schedule has no ladder, or no rewards were chosen
        // outside CSR mode. In CSR mode a null chosen list is allowed because one is built below.
        if (!a_success || a_schedule.ladder == null || (m_chosen == null && !m_csr))
        {
            Logger.LogWarning(SUBSYSTEM, string.Format("GetRewardsScheduleResponse FAILURE {0} {1} {2} {3}", a_success, a_schedule.ladder != null, m_chosen != null, m_csr ));
            m_sm.Post(Events.FAILURE, null, true);
            return;
        }

        m_day = a_schedule.activeDay;

        // m_csr is tested first, so a null m_chosen in CSR mode is never dereferenced here.
        if( m_csr || m_chosen.Count > 0 )
        {
            // user opened this from the CSR tool.
            // use the CSR day instead of the actual
            // active day and build a list of rewards.

            if( m_csr )
            {
                // A CSR day of zero keeps the schedule's active day.
                if( m_csrDay != 0 )
                    m_day = m_csrDay;

                DailyRewardClient.Ladder ladder = a_schedule.ladder[m_day];

                if( ladder.issuedRewards != null && ladder.issuedRewards.Count > 0 )
                {
                    m_chosen = ladder.issuedRewards;
                }
                else
                {
                    m_chosen = new List<DailyReward>();
                    // Random.Range with int arguments excludes the upper bound, so any available
                    // reward can be picked.
                    m_chosen.Add( ladder.availableRewards[ UnityEngine.Random.Range( 0, ladder.availableRewards.Count) ] );

                    ladder.issuedRewards = m_chosen;
                }
            }

            m_ladder = new List<RewardDisplayData>();

            // Days run from 1 to the ladder count inclusive. A missing day still adds an empty
            // entry, so list index i - 1 stays aligned with day i.
            for( int  i = 1; i < a_schedule.ladder.Count + 1; i++ )
            {
                RewardDisplayData rewardDisplay = new RewardDisplayData();

                DailyRewardClient.Ladder ladder;

                if( !a_schedule.ladder.TryGetValue( i, out ladder ))
                {
                    Logger.LogError(SUBSYSTEM, string.Format("Unable to get Day[{0}] in daily reward schedule {1}", i, a_schedule.ladder.Count));
                    m_ladder.Add( rewardDisplay );
                    continue;
                }

                DailyReward reward;

                // only find real content for the day that this reward is valid.
                // all other days use issued rewards if available. 
                // .. otherwise use a random reward for display purposes.

                if( i == m_day )
                {
                    // The active day shows the first chosen reward without the mystery image.
                    reward = m_chosen[0];
                    rewardDisplay.m_useMysteryImage = false;
                }
                else if( ladder.issuedRewards != null && ladder.issuedRewards.Count > 0 )
                {
                    reward = ladder.issuedRewards[0];
                    rewardDisplay.m_useMysteryImage = false;
                }
                else
                {
                    reward = ladder.availableRewards[ UnityEngine.Random.Range( 0, ladder.availableRewards.Count) ];
                    // A random pick is only a placeholder, so the mystery image hides it whenever
                    // more than one reward could be issued. A single available reward is shown as
                    // it is.
                    rewardDisplay.m_useMysteryImage = ladder.availableRewards.Count > 1;
                }

                EverStoreCreator creator = EverStoreManager.GetCreator(reward.TemplateId);

                if (creator != null)
                {
                    creator.SetQuantity(reward.Quantity);

                    // Only the first display entry returned by the creator is shown for a day.
                    rewardDisplay.m_displayData = creator.GetDisplayData(null)[0];
                }
                else
                {
                    Logger.LogError(SUBSYSTEM, "Unhandled reward type " + reward.TemplateId);
                }

                m_ladder.Add( rewardDisplay );
            }
        }

        Logger.LogStatus(SUBSYSTEM, "GetRewardsScheduleResponse SUCCESS");
        m_sm.Post(Events.SUCCESS, null, true);
    }

    void GetRewardsResponse(bool a_success, DailyRewardClient.RewardResults a_results)
    {
        // Outside CSR mode any failure ends the check. In CSR mode it falls through and requests
        // the schedule with whatever chosen rewards exist, possibly none.
        if (!a_success || a_results == null || a_results.chosenRewards.Count <= 0)
        {
            if( !m_csr )
            {
                Logger.LogStatus(SUBSYSTEM, string.Format("GetRewardsResponse FAILURE {0} {1} {2}", a_success, a_results == null ? 0 : a_results.chosenRewards.Count, m_csr ));
                m_sm.Post(Events.FAILURE, null, true);
                return;
            }
        }

        m_chosen = a_results != null ? a_results.chosenRewards : null;

        DailyRewardClient.Instance().GetDailyRewardSchedule(GetRewardsScheduleResponse);
    }

    void OnShowUI()
    {
        HideLoadingAnimation();

        // If the prefab is not cached, SUCCESS is posted so the machine moves on to DONE.
        GameObject popupPrefab = MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(GameScreen.Instance.DailyRewardPopupTID, 1, AssetCacher.FlushMethod.Remove);

        if (popupPrefab != null)
        {
            GameObject screenObject = GameObject.Instantiate(popupPrefab);
            if (screenObject != null)
            {
                EverUIUtils.SetParent(screenObject.GetComponent<RectTransform>(), GameScreen.Instance.transform);

                m_display = screenObject.GetComponent<DailyRewardDisplay>();

                // The machine stays in SHOW_UI until UIClosed leads to the item pack popup
                // closing, or UIClosed finds no GameScreen.
                m_display.m_closeCallback += UIClosed;
                m_display.Show(m_day, m_ladder);

                /* fire an event that the tutorial can key off of */
                EverClickerTutorialManager.Instance.PostTrigger( new EventParticipant(), ClickerTutorialEvents.TUTORIAL_EVENT_ON_SHOW_DAILY_REWARD_MENU );
            }
            else
            {
                Logger.LogError(SUBSYSTEM, "m_dailyRewardPopup is not defined in the GameScreen");
                m_sm.Post(Events.SUCCESS, null, true);
            }
        }
        else
        {
            Logger.LogError(SUBSYSTEM, "Daily reward popup prefab could not be loaded");
            m_sm.Post(Events.SUCCESS, null, true);
        }
    }

    void UIClosed()
    {
        // Without a GameScreen no reward popup opens and the flow moves to DONE, so GrantRewards
        // is not called on this path.
        if (GameScreen.Instance == null)
        {
            Logger.LogStatus(SUBSYSTEM, "UIClosed GameScreen.Instance == null SUCCESS");
            m_sm.Post(Events.SUCCESS, null, true);
            return;
        }
        else if (m_display)
        {
            m_display.m_closeCallback -= UIClosed;

            GameObject.Destroy(m_display.gameObject);
            m_display = null;

            RandomItemPackPopUp popUp = RandomItemPackPopUp.Create(RandomItemPackPopUp.PopupType.DAILY_REWARDS);

            // GrantRewards sets m_itemData, m_itemPackData and m_created, which decide below how
            // the popup is filled.
            GrantRewards();

            // A single created item takes precedence, then item pack data captured from the event,
            // then the display data of all created rewards.
            if( m_itemData != null )
            {
                List<ItemAsset> assets = new List<ItemAsset>();
                assets.Add( m_itemData );
                popUp.Init(assets);
            }
            else if (m_itemPackData != null)
            {
                popUp.Init(m_itemPackData.m_itemPackResult);
            }
            else
            {
                popUp.Init(m_created);
            }

            // SUCCESS for SHOW_UI is posted only when this popup closes.
            popUp.m_closeCallback += OnUIPopupClose;
        }
    }

    void OnUIPopupClose()
    {
        Logger.LogStatus(SUBSYSTEM, "OnUIPopupClose SUCCESS");
        m_sm.Post(Events.SUCCESS, null, true);
    }

    void OnDone()
    {
        // Hiding is guarded by m_showingLoadingAnimation, so the spinner is turned off only once
        // even though OnShowUI may already have hidden it.
        HideLoadingAnimation();

        m_chosen = null;
        Logger.LogStatus(SUBSYSTEM, "OnDone SUCCESS");
        m_sm.Post(Events.SUCCESS, null, true);

        // Listeners are notified on every completion, including failed checks where no UI was
        // shown.
        if (OnUIClosed != null)
            OnUIClosed();
    }

    public void OnItemPackCreate(EventParticipant a_participant, ClickerEvents a_event)
    {
        // Runs during creator.Create while GrantRewards has it registered, and captures the pack
        // data carried by the event.
        m_itemPackData = a_participant.GetDataByType<ItemPackCreateData>();
    }
    void GrantRewards()
    {
        // m_created collects display data across all chosen rewards. m_itemData and m_itemPackData
        // are reset for each reward, so they reflect only the last reward that had a creator.
        m_created = new List<CommonDisplayData>();

        if (m_chosen != null && m_chosen.Count > 0)
        {
            foreach (DailyReward reward in m_chosen)
            {
                EverStoreCreator creator = EverStoreManager.GetCreator(reward.TemplateId);

                if (creator != null)
                {
                    // clear the item creation data.
                    m_itemPackData = null;

                    // register for item pack creation.
                    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, OnItemPackCreate);

                    // The registration around Create lets an item pack made inside this call reach
                    // OnItemPackCreate.
                    object created = creator.Create(new Store.Creator.StoreCreateParams(reward.Quantity));

                    // clear the single asset
                    m_itemData = null;

                    // check for the single asset
                    if (!( created is List<ItemAsset> ))
                        m_itemData = created as ItemAsset;

                    // get the display data
                    List<CommonDisplayData> displayData = creator.GetDisplayData(created);

                    m_created.AddRange(displayData);

                    // un-register for the item pack.
                    MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_ITEM_PACK_CREATE, OnItemPackCreate);
                }
                else
                {
                    Logger.LogError(SUBSYSTEM, "Unhandled reward type " + reward.TemplateId);
                }
            }
        }
    }

    void ShowLoadingAnimation()
    {
        // The flag makes HideLoadingAnimation do nothing unless this manager showed the animation.
        m_showingLoadingAnimation = true;
        MonoSingleton<GameClient>.Instance.ShowLoadingAnimation(true);
    }

    void HideLoadingAnimation()
    {
        if( m_showingLoadingAnimation )
        {
            MonoSingleton<GameClient>.Instance.ShowLoadingAnimation(false);
            m_showingLoadingAnimation = false;
        }
    }
}
