/*
 * Shows the rewards of a quest pack next to the hero it belongs to, revealing the reward entries
 * one at a time. Create keeps a single popup in the static m_instance and parents it under the UI
 * canvas. Init fills the title and hero fields and starts DisplayRewards, and clicking an entry
 * opens an expanding detail popup. Closing by button or back button goes through the static
 * Destroy, which runs m_closeCallback before destroying the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestPackPopup : MonoBehaviour
{
    private const int ITEM_PACK_REWARD_ITEM_TID = 2015940788;
    private const int RANDOM_QUEST_PACK_TID = 56769395;

    [SerializeField] private float m_rewardDisplayStartWaitTime = 0.5f;
    [SerializeField] private float m_rewardDisplayTimeBetween = 0.5f;

    [SerializeField] private GameObject m_rewardPanel;
    [SerializeField] private Transform m_expandingPopupParent;
    [SerializeField] private Button m_ok;
    [SerializeField] private Image m_heroIcon;
    [SerializeField] private Text m_heroName;
    [SerializeField] private Text m_heroTitle;
    [SerializeField] private LocalizedText m_title;

    /// <summary>
    /// Invoked by Destroy just before the popup object is destroyed; a null callback is skipped.
    /// </summary>
    public System.Action m_closeCallback;

    protected static QuestPackPopup m_instance;

    public static QuestPackPopup Create()
    {
        // An existing popup is reused rather than duplicated, but it is still moved under the
        // canvas on every call.
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<QuestPackPopup>(RANDOM_QUEST_PACK_TID);
        }

        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), Game.instance.uiManager.Canvas.transform);

        return m_instance;
    }

    public static void Destroy()
    {
        if (m_instance != null)
        {
            if(m_instance.m_closeCallback != null)
            {
                m_instance.m_closeCallback();
            }

            // With an argument this resolves to UnityEngine.Object.Destroy, not to this
            // parameterless static Destroy.
            Destroy(m_instance.gameObject);
        }

        // Cleared even when no popup exists, so the next Create builds a fresh one.
        m_instance = null;
    }

    public void Close()
    {
        Destroy();
    }

    public void Init(List<ItemAsset> a_items, HeroTemplateAsset a_hero, string a_title)
    {
        m_title.m_madLibs.AddArg("QuestPack", a_title);
        m_title.RefreshText();

        m_heroIcon.sprite = a_hero.PortraitIcon;
        m_heroName.text = a_hero.DisplayName;
        m_heroTitle.text = a_hero.TitleName;

        // The coroutine runs on this component, so Unity stops it when the popup is destroyed.
        StartCoroutine(DisplayRewards(a_items));
    }

    /// <summary>
    /// With the default timings and three items, the first entry appears 0.5 s after Init plus the
    /// prefab load time, and the next two appear 0.5 s and 1.0 s after that. A failed load, a
    /// failed instantiation or a missing ItemPackRewardEntry stops all remaining entries.
    /// </summary>
    private IEnumerator DisplayRewards(List<ItemAsset> a_items)
    {
        yield return new WaitForSeconds(m_rewardDisplayStartWaitTime);

        GameObject prefab = null;
        // prefab stays null if the load callback does not supply a GameObject, which the check
        // below catches.
        yield return StartCoroutine(AssetFactory.Instance().AsyncLoadAsset<GameObject>(ITEM_PACK_REWARD_ITEM_TID,
            (a_object) =>
                {
                    prefab = a_object as GameObject;
                }));

        if (prefab == null)
        {
            Platform.Logging.Logger.LogError("QuestPackPopup", "unable to find TID " + ITEM_PACK_REWARD_ITEM_TID);
            yield break;
        }

        foreach (ItemAsset item in a_items)
        {
            GameObject popup = Instantiate<GameObject>(prefab);
            if (popup == null)
            {
                yield break;
            }

            ItemPackRewardEntry rewardEntry = popup.GetComponent<ItemPackRewardEntry>();
            if (rewardEntry == null)
            {
                yield break;
            }

            rewardEntry.SetDisplayData(item);
            rewardEntry.OnItemClickedEvent += OnRewardEntryClicked;
            EverUIUtils.SetParent(popup.GetComponent<RectTransform>(), m_rewardPanel.transform);
            yield return new WaitForSeconds(m_rewardDisplayTimeBetween);

        }
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        BackButtonEventData eventData = a_participant.GetDataByType<BackButtonEventData>();
        if (eventData != null)
        {
            eventData.Complete = true;
        }

        Close();
    }

    private void OnRewardEntryClicked(ItemPackRewardEntry a_entry)
    {
        if (a_entry == null || m_expandingPopupParent == null)
        {
            return;
        }

        ExpandingPopup popup = ExpandingPopup.Create(m_expandingPopupParent);
        // A concrete reward item takes precedence; otherwise the entry's display name, description
        // and icon are shown. With neither, the popup is created but not shown.
        if (a_entry.RewardItem != null)
        {
            popup.Item = a_entry.RewardItem;
            popup.Show(false);
        }
        else if (a_entry.DisplayData != null)
        {
            popup.Show(a_entry.DisplayData.Name, a_entry.DisplayData.Description, a_entry.DisplayData.GetIcon());
        }
    }

    void Start()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    void OnDestroy()
    {
        if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
        {
            Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }
}
