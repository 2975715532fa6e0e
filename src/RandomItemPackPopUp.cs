/*
 * Shows a singleton pop-up that reveals reward entries one at a time. Create builds or reuses the
 * instance, parents it to the main UI canvas and picks the title for the popup type. Init then
 * hands it either item assets or display data, which a coroutine turns into clickable entries with
 * delays between them. Batches that arrive while one is being shown are queued and started when
 * that batch ends. Destroy runs the close callback, frees the instance and lets the banner manager
 * resume.
 */
using System.Collections;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;
using UnityEngine;
using UnityEngine.UI;
using Logger = Platform.Logging.Logger;

public class RandomItemPackPopUp : MonoBehaviour
{
   #region Ids
   private const int ITEM_PACK_REWARD_ITEM_TID = 2015940788;
   private const int RANDOM_ITEM_PACK_TID = 365010108;
   #endregion

   #region UIElements
   /// <summary>
   /// Selects which localized title Create shows; DEFAULT, and any value without its own case, uses
   /// m_defaultText.
   /// </summary>
   public enum PopupType
   {
      DEFAULT,
      MAILBOX,
      DAILY_REWARDS,
      TIME_GATE,
      GUILD
   }

   public Button m_ok;
   public GameObject m_rewardPanel;
   public LocalizedText m_titleText;
   public LocalizationText m_defaultText;
   public LocalizationText m_rewardText;
   public LocalizationText m_mailRewardText;
   public LocalizationText m_timeGateRewardText;
   public LocalizationText m_guildRewardText;
   [SerializeField]
   private LocalizedText m_okText;

   public ScrollRect m_rewardsScrollRect;
   public ItemBanner m_spellBanner;
   public Transform m_expandingPopupParent;

   /// <summary>
   /// Batch being shown by the running coroutine, or null when idle; while it is non-null,
   /// Init(List&lt;ItemAsset&gt;) queues instead of starting a batch.
   /// </summary>
   private List<ItemAsset> m_items;
   private List<CommonDisplayData> m_displayData;

   public float m_rewardDisplayStartWaitTime = 0.5f;
   public float m_rewardDisplayTimeBetween = 0.5f;

   /// <summary>
   /// Items and display data that arrived mid-batch; when a batch finishes, DisplayRewards copies
   /// one of these into the active fields and clears it.
   /// </summary>
   private List<ItemAsset> m_itemsQueue = new List<ItemAsset>();
   private List<CommonDisplayData> m_displayDataQueue = new List<CommonDisplayData>();

   #endregion

   /// <summary>
   /// The only instance; Create reuses it, and Destroy sets it back to null so the next Create
   /// instantiates a new one.
   /// </summary>
   protected static RandomItemPackPopUp m_instance;
   /// <summary>
   /// Handle of the running DisplayRewards coroutine; EnsureRewardsDisplay starts one only while
   /// this is null.
   /// </summary>
   private Coroutine m_coroutine;

   /// <summary>
   /// Invoked by Destroy before the popup object is destroyed.
   /// </summary>
   public System.Action m_closeCallback;

   /// <summary>
   /// Repeated calls reuse the existing popup but still reparent it to the canvas and replace its
   /// title, so the latest popup type wins. The banner manager flag set here is cleared in Destroy.
   /// </summary>
   public static RandomItemPackPopUp Create(PopupType a_popupType = PopupType.DEFAULT)
   {
      if (m_instance == null)
      {
         m_instance = AssetFactory.Instance().InstantiateComponent<RandomItemPackPopUp>(RANDOM_ITEM_PACK_TID);
      }

      ItemBannerManager.Instance.RandomItemPackDisplayActive = true;

      EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), Game.instance.uiManager.Canvas.transform);

      m_instance.UpdatePopupType( a_popupType );

      return m_instance;
   }

   public static RandomItemPackPopUp Instance()
   {
      return m_instance;
   }

   /// <summary>
   /// The callback runs while the instance is still alive. Afterwards the banner manager is told
   /// the display ended and is resumed, even when there was no instance.
   /// </summary>
   public static void Destroy()
   {

      if (m_instance != null)
      {
         if (m_instance.m_closeCallback != null)
            m_instance.m_closeCallback();
      }

      if (m_instance != null && m_instance.gameObject != null)
      {
         Destroy(m_instance.gameObject);
      }

      ItemBannerManager.Instance.RandomItemPackDisplayActive = false;
      ItemBannerManager.Instance.Resume();

      m_instance = null;

   }

   /// <summary>
   /// Works through the static Destroy, so it tears down whichever popup is the current singleton.
   /// </summary>
   public void Close()
   {

      Destroy();
   }

   /// <summary>
   /// The first list is shown right away; while a batch of items is held, later lists are appended
   /// to m_itemsQueue and shown after it. The list is kept by reference, not copied.
   /// </summary>
   public void Init(List<ItemAsset> a_items)
   {
      if (m_items != null)
      {
         m_itemsQueue.AddRange( a_items );
      }
      else
      {
         m_items = a_items;
         EnsureRewardsDisplay();
      }
   }

   /// <summary>
   /// Queues while m_displayData is set or a batch coroutine is running. Each kind has its own
   /// queue.
   /// </summary>
   public void Init(List<CommonDisplayData> a_created)
   {
      if (m_displayData != null || m_coroutine != null)
      {
         m_displayDataQueue.AddRange( a_created );
      }
      else
      {
         m_displayData = a_created;
         EnsureRewardsDisplay();
      }
   }

   /// <summary>
   /// Swaps the title's localization source for the given type and refreshes both the title and the
   /// OK caption; missing text components are skipped.
   /// </summary>
   private void UpdatePopupType( PopupType a_popupType )
   {
      LocalizationText textVal = null;
      switch( a_popupType )
      {
         case PopupType.DAILY_REWARDS:
            textVal = m_rewardText;
            break;
         case PopupType.MAILBOX:
            textVal = m_mailRewardText;
            break;
         case PopupType.TIME_GATE:
            textVal = m_timeGateRewardText;
            break;
         case PopupType.GUILD:
            textVal = m_guildRewardText;
            break;
         default:
            textVal = m_defaultText;
            break;
      }

      if ( m_titleText != null )
      {
         m_titleText.m_text = textVal;
         m_titleText.RefreshText();
      }

      if ( m_okText != null )
      {
         m_okText.RefreshText();
      }
   }

   private void EnsureRewardsDisplay()
   {
      if (m_coroutine == null)
      {
         m_coroutine = StartCoroutine(DisplayRewards());
      }
   }

   /// <summary>
   /// Waits the start delay and loads the entry prefab asynchronously. It then adds one entry per
   /// display data element, followed by one per item; after each entry it waits
   /// m_rewardDisplayStartWaitTime for display data or m_rewardDisplayTimeBetween for items. For
   /// example, two data entries and three items with both delays at 0.5 take about 0.5 + 1.0 + 1.5
   /// seconds, plus loading and frame time.
   /// </summary>
   private IEnumerator DisplayRewards()
   {
      yield return new WaitForSeconds(m_rewardDisplayStartWaitTime);

      if (m_rewardsScrollRect != null)
      {
         // Scrolling is turned off while entries are being appended and turned back on once the
         // batch finishes.
         m_rewardsScrollRect.enabled = false;
      }
      GameObject prefab = null;

      // The callback stores the loaded object in the local variable, which the coroutine reads
      // after the load finishes.
      yield return StartCoroutine(AssetFactory.Instance().AsyncLoadAsset<GameObject>
      (
         ITEM_PACK_REWARD_ITEM_TID,
         delegate(object a_object)
         {
            prefab = a_object as GameObject;
         }
         )
      );

      if (prefab == null)
      {
         Logger.LogError("RandomItemPackPopup", "Prefab not found " + ITEM_PACK_REWARD_ITEM_TID);
         yield break;
      }

      if (m_displayData != null)
      {
         foreach( var item in m_displayData )
         {
            GameObject popup = Instantiate(prefab);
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

            // Waits one frame after parenting the entry, then pins the scroll view to its
            // bottom-left normalized position.
            yield return null;
            if (m_rewardsScrollRect != null)
            {
               m_rewardsScrollRect.normalizedPosition = Vector2.zero;
            }

            yield return new WaitForSeconds(m_rewardDisplayStartWaitTime);
         }
      }

      if (m_items != null)
      {
         foreach ( var item in m_items )
         {
            GameObject popup = Instantiate(prefab);
            if ( popup == null )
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

            yield return null;
            if (m_rewardsScrollRect != null)
            {
               m_rewardsScrollRect.normalizedPosition = Vector2.zero;
            }

            yield return new WaitForSeconds(m_rewardDisplayTimeBetween);
         }
      }

      if (m_rewardsScrollRect != null)
      {
         m_rewardsScrollRect.enabled = true;
      }

      // Clearing these fields and the handle first lets EnsureRewardsDisplay start a new coroutine
      // and lets Init start fresh batches directly.
      m_items = null;
      m_displayData = null;
      m_coroutine = null;

      // Only one queue is drained per batch, items first; queued display data waits until the item
      // batch ahead of it finishes.
      if (m_itemsQueue.Count > 0)
      {
         m_items = new List<ItemAsset>();
         m_items.AddRange( m_itemsQueue );
         m_itemsQueue.Clear();
         EnsureRewardsDisplay();
      }
      else if (m_displayDataQueue.Count > 0)
      {
         m_displayData = new List<CommonDisplayData>();
         m_displayData.AddRange( m_displayDataQueue );
         m_displayDataQueue.Clear();
         EnsureRewardsDisplay();
      }
   }

   /// <summary>
   /// Opens a detail popup under m_expandingPopupParent. It uses the entry's item asset when there
   /// is one and otherwise falls back to the display data's name, description and icon.
   /// </summary>
   private void OnRewardEntryClicked( ItemPackRewardEntry a_entry )
   {
      if (a_entry == null)
      {
         return;
      }

      if (m_expandingPopupParent == null)
      {
         return;
      }

      ExpandingPopup popup = ExpandingPopup.Create(m_expandingPopupParent);
      if (a_entry.RewardItem != null)
      {
         popup.Item = a_entry.RewardItem;
         popup.Show(false);
      }
      else
      if (a_entry.DisplayData != null)
      {
         popup.Show(a_entry.DisplayData.Name, a_entry.DisplayData.Description, a_entry.DisplayData.GetIcon());
      }
   }

   /// <summary>
   /// Marks the back-button event data as handled when present, then closes the popup.
   /// </summary>
   private void OnBackButton( EventParticipant a_participant, ClickerEvents a_event)
   {
      if ( a_participant.GetDataByType<BackButtonEventData>() != null )
         a_participant.GetDataByType<BackButtonEventData>().Complete = true;

      Close();
   }

   /// <summary>
   /// Registration happens only if a GameClient exists at start; OnDestroy removes it under the
   /// same check.
   /// </summary>
   private void Start()
   {
      if ( MonoSingleton<GameClient>.HasInstance )
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
            ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
            OnBackButton);
      }
   }

   private void OnDestroy()
   {
      if ( MonoSingleton<GameClient>.HasInstance )
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
            ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
            OnBackButton);
      }
   }
}
