/*
 * Shows one clickable weak spot for a random lifespan between the client constants' minimum and
 * maximum. Init parents it, starts DeathTimer and hooks modal-popup events that hide or show its
 * spawn particles. A pointer down, or a pointer enter when premium auto-click is owned, queues
 * DelayTap, which calls OnClicked a frame later. A click before the fade window raises
 * OnWeakspotClickedEvent and stops the timer; otherwise DeathTimer fades the spot and raises
 * OnWeakspotTimeoutEvent. The animator receives the enabled, clicked or timed-out trigger at each
 * stage.
 */
using System;
using System.Collections;
using Platform.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WeakSpotUI : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler
{
  [SerializeField]
  private Image m_clickBlockerImage;
  [SerializeField]
  private GameObject m_spawnFxObject;
  [SerializeField]
  private GameObject m_contextualizationFXObject;
  [SerializeField]
  [Tooltip("The name of the animator parameter to trigger when this object becomes enabled.")]
  protected string m_enabledTrigger = "onEnabled";
  [Tooltip("The animator associated with the prefab, so we can control it's visual state.")]
  [SerializeField]
  protected Animator m_weakSpotAnimator;
  [SerializeField]
  [Tooltip("The name of the animator parameter to trigger when this object needs to be disabled due to a time out.")]
  protected string m_timedOutTrigger = "onTimedOut";
  [Tooltip("The name of the animator parameter to trigger when this object needs to be disabled because the player clicked on it")]
  [SerializeField]
  protected string m_clickedTrigger = "onClicked";
  private float m_lifeSpan;
  /// <summary>
  /// Time.time at Init, used by OnClicked to measure elapsed lifespan.
  /// </summary>
  private float m_startTime;
  private WeakSpotInstance m_weakSpotInstance;
  private Coroutine m_deathCR;
  /// <summary>
  /// Set by the first accepted click, so later queued taps are ignored.
  /// </summary>
  private bool m_clicked;
  public Action<WeakSpotInstance> OnWeakspotClickedEvent;
  public Action<WeakSpotInstance> OnWeakspotTimeoutEvent;

  public GameObject ContextualizationFXObject
  {
    get
    {
      return this.m_contextualizationFXObject;
    }
  }

  public Animator WeakSpotAnimator
  {
    get
    {
      return this.m_weakSpotAnimator;
    }
  }

  public string EnabledTrigger
  {
    get
    {
      return this.m_enabledTrigger;
    }
  }

  public string TimedOutTrigger
  {
    get
    {
      return this.m_timedOutTrigger;
    }
  }

  public string ClickedTrigger
  {
    get
    {
      return this.m_clickedTrigger;
    }
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    this.StartCoroutine(this.DelayTap());
  }

  /// <summary>
  /// Hovering counts as a tap only when PremiumAutoClickLevel is above zero.
  /// </summary>
  public void OnPointerEnter(PointerEventData eventData)
  {
    if ((long) GlobalStats.PremiumAutoClickLevel <= 0L)
      return;
    this.StartCoroutine(this.DelayTap());
  }

  public void OnPointerUp(PointerEventData eventData)
  {
  }

  public void OnPointerClick(PointerEventData eventData)
  {
  }

  public void Init(WeakSpotInstance a_weakSpotInstance, RectTransform a_attachNode)
  {
    ClientConstants clientConstants = MonoSingleton<GameClient>.Instance.ClientConstants;
    this.m_weakSpotInstance = a_weakSpotInstance;
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, new EventManager.EventHandler(this.DisableSpawnFX));
    MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, new EventManager.EventHandler(this.EnableSpawnFX));
    this.transform.SetParent(a_attachNode, false);
    this.transform.localPosition = Vector3.zero;
    // Random.Range with floats picks a lifespan anywhere between the two constants.
    this.m_lifeSpan = UnityEngine.Random.Range(clientConstants.MinWeakSpotLifespan, clientConstants.MaxWeakSpotLifespan);
    this.m_startTime = Time.time;
    this.m_clicked = false;
    // Particles start hidden if a modal popup is already open.
    this.EnableFX(!Game.instance.ModalPopupOpen);
    if (this.m_clickBlockerImage != null)
      this.m_clickBlockerImage.enabled = true;
    if (this.m_weakSpotInstance.WeakSpotData.WeakSpotAppearSound != null)
      this.m_weakSpotInstance.WeakSpotData.WeakSpotAppearSound.Play(null);
    if (this.WeakSpotAnimator != null && this.WeakSpotAnimator.isInitialized)
      this.WeakSpotAnimator.SetTrigger(this.EnabledTrigger);
    // Stops any timer left from an earlier Init, so only one DeathTimer runs.
    if (this.m_deathCR != null)
      this.StopCoroutine(this.m_deathCR);
    this.m_deathCR = this.StartCoroutine(this.DeathTimer());
  }

  private void Cleanup()
  {
    MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, new EventManager.EventHandler(this.DisableSpawnFX));
    MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, new EventManager.EventHandler(this.EnableSpawnFX));
  }

  /// <summary>
  /// Waits until the fade window opens, then disables the click blocker, plays the fade sound,
  /// waits the fade time and raises the timeout. Example: a lifespan of 5 s and a fade of 1 s give
  /// the fade at 4 s and the timeout at 5 s. If the instance is no longer active after the first
  /// wait, nothing fires.
  /// </summary>
  protected IEnumerator DeathTimer()
  {
    yield return new WaitForSeconds(this.m_lifeSpan - MonoSingleton<GameClient>.Instance.ClientConstants.WeakSpotFadeTime);
    if (this.m_weakSpotInstance.IsActive)
    {
      if (this.m_clickBlockerImage != null)
        this.m_clickBlockerImage.enabled = false;
      if (this.m_weakSpotInstance.WeakSpotData.WeakSpotFadeSound != null)
        this.m_weakSpotInstance.WeakSpotData.WeakSpotFadeSound.Play(null);
      yield return new WaitForSeconds(MonoSingleton<GameClient>.Instance.ClientConstants.WeakSpotFadeTime);
      if (this.OnWeakspotTimeoutEvent != null)
        this.OnWeakspotTimeoutEvent(this.m_weakSpotInstance);
      if (this.WeakSpotAnimator != null && this.WeakSpotAnimator.isInitialized)
        this.WeakSpotAnimator.SetTrigger(this.TimedOutTrigger);
      // Unregisters the modal popup listeners that Init added.
      this.Cleanup();
    }
    this.m_deathCR = null;
  }

  private void EnableSpawnFX(EventParticipant a_participant, ClickerEvents a_event)
  {
    this.EnableFX(true);
  }

  private void DisableSpawnFX(EventParticipant a_participant, ClickerEvents a_event)
  {
    this.EnableFX(false);
  }

  private void EnableFX(bool a_enable)
  {
    if (this.m_spawnFxObject == null)
      return;
    GameUtils.ShowParticleFX(a_enable, this.m_spawnFxObject.transform);
  }

  private IEnumerator DelayTap()
  {
    // Defers the click by one frame.
    yield return null;
    this.OnClicked();
  }

  private void OnClicked()
  {
    // Rejects repeats, and taps once the fade window has started, which is the same moment
    // DeathTimer disables the click blocker.
    if (this.m_clicked || Time.time - this.m_startTime > this.m_lifeSpan - MonoSingleton<GameClient>.Instance.ClientConstants.WeakSpotFadeTime)
      return;
    // Also cancels other queued DelayTap coroutines and the death timer.
    this.StopAllCoroutines();
    if (!tid.IsNull(this.m_weakSpotInstance.WeakSpotData.TapFX))
    {
      // The tap effect is taken from the pool at this spot's position and handed to a
      // TimedReturnObject with TapFXLifespan.
      GameObject tapFx = MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(this.m_weakSpotInstance.WeakSpotData.TapFX, null, new Vector3?(this.transform.position), true);
      new TimedReturnObject(tapFx, this.m_weakSpotInstance.WeakSpotData.TapFXLifespan);
    }
    if (this.OnWeakspotClickedEvent != null)
      this.OnWeakspotClickedEvent(this.m_weakSpotInstance);
    if (this.WeakSpotAnimator != null && this.WeakSpotAnimator.isInitialized)
      this.WeakSpotAnimator.SetTrigger(this.ClickedTrigger);
    if (this.m_weakSpotInstance.WeakSpotData.WeakSpotClickSound != null)
      this.m_weakSpotInstance.WeakSpotData.WeakSpotClickSound.Play(null);
    this.m_clicked = true;
    if (this.m_deathCR == null)
      return;
    this.StopCoroutine(this.m_deathCR);
  }
}
