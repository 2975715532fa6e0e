/*
 * Shows a confirmation popup for a gem-priced refresh action and keeps its cost display current.
 * Show configures the nested RefreshButton from RefreshArgs and triggers the first update. After
 * that, a shared one-second timer and gem-added events call UpdateUIElements, which fills in the
 * prompt and button or cancels the popup when the action is disabled or has no positive cost.
 * Clicking the button either completes the purchase through the caller's callback and closes, or
 * offers to open the currency store. Subclasses create their own prefab through Create<T> and
 * extend UpdateUIElements and NotifyPurchaseFailed.
 */
using System;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class RefreshPopupControl : MonoBehaviour
{
   /// <summary>
   /// Supplies the cost on demand, so each refresh reads the current price.
   /// </summary>
   public delegate long LongAction();

   [Serializable]
   protected class RefreshButton
   {
      public Action<long> OnClick;
      public LongAction GetGemCost;

      [SerializeField]
      [Tooltip("Button element that triggers the purchase.")]
      private Button m_button;
      [SerializeField]
      [Tooltip("Gem icon used when the player can afford the purchase.")]
      private Image m_gemIcon;
      [SerializeField]
      [Tooltip("Red gem icon used when the player cannot afford the purchase.")]
      private Image m_gemRedIcon;
      [SerializeField]
      [Tooltip("Inactive icon to display when the player cannot afford the purchase.")]
      private Image m_inactiveIcon;
      [SerializeField]
      [Tooltip("Default button caption.")]
      private LocalizationText m_defaultCaption;
      [SerializeField]
      [Tooltip("Text field containing the button caption.")]
      private LocalizedText m_caption;
      [SerializeField]
      [Tooltip("Text field containing the cost when the player can afford it.")]
      private LocalizedText m_amtText;
      [SerializeField]
      [Tooltip("Text field containing the cost when the player cannot afford it.")]
      private LocalizedText m_amtRedText;

      public bool Enabled { get; set; }
      public LocalizationText OverrideCaption { get;  set; }

      /// <summary>
      /// A missing cost function gives -1, which is passed to CanAfford as is. On success the
      /// success sound plays and OnClick receives the cost that was checked; otherwise the failure
      /// sound plays and false is returned. The button must carry a ConditionalSounds component.
      /// </summary>
      public bool AttemptPurchase()
      {
         long cost = ( GetGemCost == null )? (-1) : GetGemCost();
         ConditionalSounds conditionalSounds = m_button.GetComponent<ConditionalSounds>();
         if ( MonoSingleton<GameClient>.Instance.Gems.CanAfford(cost))
         {
            Game.PlaySoundByName(conditionalSounds.m_successSound,
                        conditionalSounds.m_successSoundGroupID, null);

            if (OnClick != null)
            {
               OnClick(cost);
            }

            return true;
         }
         else
         {
            Game.PlaySoundByName(conditionalSounds.m_failureSound, conditionalSounds.m_failureSoundGroupID, null);
         }

         return false;
      }

      /// <summary>
      /// Enables the button; a null caption makes Refresh fall back to m_defaultCaption.
      /// </summary>
      public void Configure(LongAction GetCost, Action<long> OnConfirm, LocalizationText a_overrideCaption)
      {
         Enabled = true;
         GetGemCost = GetCost;
         OnClick = OnConfirm;
         OverrideCaption = a_overrideCaption;
      }

      /// <summary>
      /// Writes the cost into both amount fields and shows exactly one set: the plain gem icon and
      /// amount when affordable, or the red icon, red amount and inactive icon when not.
      /// </summary>
      public void Refresh()
      {
         UIUtils.SetActive( m_button, Enabled );
         UIUtils.SetText( m_caption, OverrideCaption ?? m_defaultCaption );

         long cost = ( GetGemCost == null )? (-1) : GetGemCost();
         UIUtils.SetMadlibArgs( m_amtText, "Amount", cost.ToString(), true );
         UIUtils.SetMadlibArgs( m_amtRedText, "Amount", cost.ToString(), true );
         bool active = MonoSingleton<GameClient>.Instance.Gems.CanAfford(cost);
         UIUtils.SetActive( m_gemIcon, active );
         UIUtils.SetActive( m_gemRedIcon, !active );
         UIUtils.SetActive( m_amtText, active );
         UIUtils.SetActive( m_amtRedText, !active );
         UIUtils.SetActive( m_inactiveIcon, !active );
      }
   }

   private const int REFRESH_POPUP_TID = 1840690414;

   [SerializeField]
   [Tooltip("The primary reroll/respec button.")]
   private RefreshButton m_rerollButton = new RefreshButton();
   [SerializeField]
   [Tooltip("Message displayed when the purchase fails.")]
   private LocalizationText m_gemPurchaseFail;

   [SerializeField]
   [Tooltip("Text field containing the reroll prompt for the UI.")]
   private LocalizedText m_rerollDescription;

   private LocalizationText m_confirmRerollText;

   private Action OnCancel;

   protected string Name
   {
      get;
      private set;
   }

   private RectTransform m_myRectTransform;
   protected RectTransform ObjectRectTransform
   {
      get
      {
         if ( m_myRectTransform == null )
         {
            m_myRectTransform = GetComponent<RectTransform>();
         }
         return m_myRectTransform;
      }
   }

   /// <summary>
   /// Static, so one timer is created on the first Start and shared by every popup of this class
   /// and its subclasses; each instance adds UpdateUIElements to it and removes it on destroy.
   /// </summary>
   private static GameUtils.SharedTimer sm_tickEverySecondTimer;

   private void Start()
   {
      if ( sm_tickEverySecondTimer == null )
      {
         sm_tickEverySecondTimer = new GameUtils.SharedTimer( "IntervalCounter", 1.0f, true);
      }
      sm_tickEverySecondTimer.m_timedEvent += UpdateUIElements;

      // Start assumes a GameClient exists, while OnDestroy checks for one before unregistering.
      MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
         ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
         OnBackButton);
      MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(
         ClickerEvents.EVENT_ON_ADD_GEM,
         UpdateGemCount);
   }

   protected virtual void OnDestroy()
   {
      if ( sm_tickEverySecondTimer != null )
      {
         sm_tickEverySecondTimer.m_timedEvent -= UpdateUIElements;
      }

      if (MonoSingleton<GameClient>.HasInstance)
      {
         MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
            ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP,
            OnBackButton);
         MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(
            ClickerEvents.EVENT_ON_ADD_GEM,
            UpdateGemCount);
      }
   }

   /// <summary>
   /// The button is configured before the popup is activated because UpdateUIElements, run at the
   /// end, reads that configuration and may cancel immediately.
   /// </summary>
   public void Show(RefreshArgs a_rerollArgs, System.Action OnCancel)
   {
      m_rerollButton.Configure( a_rerollArgs.GetCost, a_rerollArgs.OnConfirm, a_rerollArgs.m_overrideCaption );

      m_confirmRerollText = a_rerollArgs.m_confirmText;

      this.Name = a_rerollArgs.m_name;
      this.OnCancel = OnCancel;
      gameObject.SetActive(true);

      UpdateUIElements();
   }

   /// <summary>
   /// Returns null when there is no canvas or the prefab fails to instantiate; otherwise it parents
   /// the new popup to the canvas.
   /// </summary>
   protected static T Create<T>( int a_popupID, Canvas a_canvasParent ) where T : RefreshPopupControl
   {
      if ( a_canvasParent == null )
      {
         return null;
      }

      RefreshPopupControl popup = AssetFactory.Instance().InstantiateComponent<T>(a_popupID);
      if ( popup == null )
      {
         return null;
      }
      EverUIUtils.SetParent(popup.ObjectRectTransform, a_canvasParent.transform );

      return popup as T;
   }

   public static RefreshPopupControl Create( Canvas a_canvasParent )
   {
      return Create<RefreshPopupControl>(REFRESH_POPUP_TID, a_canvasParent );
   }

   protected void Destroy()
   {
      Destroy(gameObject);
   }

   protected virtual void NotifyPurchaseFailed()
   {
      // Yes opens the store without closing this popup; No cancels it.
      GenericPopupControl.DisplayWindow(null, m_gemPurchaseFail.Text, GenericPopupControl.ButtonType.YES_NO, delegate(){ OpenStore(); }, delegate(){ CancelPopup(); } );
   }

   private void OpenStore()
   {
      if ( Game.instance == null ||
           Game.instance.StateMachine == null )
      {
         CancelPopup();
         return;
      }

      // Uses the Unity object truth test, so a destroyed store screen counts as absent and a new
      // one is created.
      if (StoreScreen.Instance == false)
      {
         StoreScreen.Create(Game.instance.uiManager.Canvas.transform, "Currency");
      }
      else
      {
         StoreScreen.Instance.SelectCategory("Currency");
      }
   }

   /// <summary>
   /// Fills the Cost and PowerHere arguments before applying the text, then shows the given prompt
   /// or, if there is none, re-renders the field's current text.
   /// </summary>
   protected void RefreshPrompt( LocalizedText a_field, LocalizationText a_prompt, long a_cost )
   {
      if ( a_field != null )
      {
         UIUtils.SetMadlibArgs( a_field, "Cost", a_cost, false );
         UIUtils.SetMadlibArgs( a_field, "PowerHere", Name, false );
         if (a_prompt != null)
         {
            UIUtils.SetText(a_field, a_prompt);
         }
         else
         {
            a_field.RefreshText();
         }
      }
   }

   /// <summary>
   /// A disabled button or a cost of zero or less cancels the popup; a missing cost function yields
   /// -1 and cancels too. For example, a cost of 25 puts 25 into the prompt and refreshes the
   /// button.
   /// </summary>
   protected virtual void UpdateUIElements()
   {
      if (!m_rerollButton.Enabled)
      {
         CancelPopup();
         return;
      }

      long rerollCost = ( m_rerollButton.GetGemCost == null )? (-1) : m_rerollButton.GetGemCost();
      if ( rerollCost <= 0 )
      {
         CancelPopup();
         return;
      }

      RefreshPrompt( m_rerollDescription, m_confirmRerollText, rerollCost );
      m_rerollButton.Refresh();
   }

   public class RefreshArgs
   {
      public System.Action<long> OnConfirm;
      public LocalizationText m_confirmText;
      public LocalizationText m_overrideCaption;
      public LongAction GetCost;
      public string m_name;
   }

   /// <summary>
   /// Runs the cancel callback before destroying the popup, unlike a successful purchase, which
   /// destroys it without calling back.
   /// </summary>
   public void CancelPopup()
   {
      if ( OnCancel != null )
      {
         OnCancel();
      }

      Destroy();
   }

   public void ClickReroll()
   {
      if ( m_rerollButton.AttemptPurchase() )
      {
         Destroy();
      }
      else
      {
         NotifyPurchaseFailed();
      }
   }

   private void OnBackButton( EventParticipant a_participant, ClickerEvents a_event)
   {
      if ( a_participant.GetDataByType<BackButtonEventData>() != null )
         a_participant.GetDataByType<BackButtonEventData>().Complete = true;

      CancelPopup();
   }

   /// <summary>
   /// Gem changes re-evaluate affordability at once instead of waiting for the next timer tick.
   /// </summary>
   private void UpdateGemCount( EventParticipant a_participant, ClickerEvents a_event )
   {
      UpdateUIElements();
   }
}
