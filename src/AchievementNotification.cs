/*
 * Queues mission progress notifications and plays them one at a time on the UI canvas. Create
 * builds a filled-in notification and enqueues it, and OnAchievementAward calls Create for
 * missions that are started but not completed. Every notification's Update works on the same
 * static queue, active notification and timer. A queued notification starts only when no tutorials
 * are queued and the game is running. Once at least 0.9 seconds have passed and its animator
 * reaches the End state, it is destroyed, which frees the slot for the next one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//de facto monlithic mission and achievement notification
public class AchievementNotification : MonoBehaviour
{
    /// <summary>
    /// Asset id passed to the asset factory in Create.
    /// </summary>
    const int ACHEIVEMENT_NOTIF_TID = 1798924293;
    /// <summary>
    /// Static state shared by all instances; the lock in Update guards access to it.
    /// </summary>
    static float m_animationTimeElapesd;
    static float m_animationLength;
    static AchievementNotification activePrefab;
    static private readonly object m_lockobj = new object();

    [SerializeField] Image m_rewardIcon;
    [SerializeField] Text m_achievementName;
    [SerializeField] Text m_achievementDescription;

    [SerializeField]
    SpecificSoundGroup m_AnimationSound;

    static Queue<AchievementNotification> prefabQueue;

    Animator m_animator;

    void Start()
    {
        m_animator = GetComponent<Animator>();
    }


    void Update()
    {
        lock(m_lockobj)
        {
            //Ensure there is an active prefab
            if (null != AchievementNotification.activePrefab)
            {
                m_animationTimeElapesd += Time.deltaTime;

                if (m_animationTimeElapesd > 0.9f)
                {
                    //Ensure that the prefab has finished the Start animation and is now in its idle state
                    if (AchievementNotification.activePrefab.m_animator.GetCurrentAnimatorStateInfo(0).IsName("End"))
                    {
                        GameObject.Destroy(AchievementNotification.activePrefab.gameObject);
        
                        AchievementNotification.activePrefab = null;
                    }
                }
            }
            //no active prefab, but we've got queue to shuffle through
            //starts the next animation
            else if (null != AchievementNotification.prefabQueue
            //tutes take priority
            && EverClickerTutorialManager.Instance.QueuedTutorialCount == 0

            && Game.instance.StateMachine.IsInState(Game.Keys.RUNNING))
            {
                //presently, AchievementNotification.activePrefab will ALWAYS be null, but the while loop is harmless at the 1 iteration it will live and emplements the policy we describe.
                while (null == AchievementNotification.activePrefab && 0 < AchievementNotification.prefabQueue.Count)
                {
                    //invariant, !(null == AchievementNotification.prefabQueue)
                    AchievementNotification.activePrefab = AchievementNotification.prefabQueue.Dequeue();

                    // Null entries are skipped and the loop dequeues the next one.
                    if(null == AchievementNotification.activePrefab)
                        continue;

                    // The Play trigger starts the animation, and the timer restarts so that the
                    // 0.9 second wait counts from here.
                    AchievementNotification.activePrefab.m_animator.SetTrigger("Play");
                    if (m_AnimationSound != null)
                        m_AnimationSound.Play();

                    AchievementNotification.activePrefab.ResetElapsedTime();
                }
            }
        }
    }

    void ResetElapsedTime()
    {
        m_animationTimeElapesd = 0f;
    }

    /// <summary>
    /// Creates the queue on first use and clears the active slot with it. The notification is
    /// parented to the canvas immediately but only animates once an Update dequeues it.
    /// </summary>
    public static AchievementNotification Create(AchievementAwardData a_notificationData)
    {
        if(null == AchievementNotification.prefabQueue)
        {
            AchievementNotification.prefabQueue = new Queue<AchievementNotification>();
            AchievementNotification.activePrefab = null;
        }

        AchievementNotification retVal = AssetFactory.Instance().InstantiateComponent<AchievementNotification>( ACHEIVEMENT_NOTIF_TID );
        retVal.m_rewardIcon.sprite = a_notificationData.m_MissionProgress.mission.icon;
        retVal.m_achievementName.text = a_notificationData.m_MissionProgress.mission.displayName.Text;
        retVal.m_achievementDescription.text  = a_notificationData.m_MissionProgress.mission.description.Text;

        EverUIUtils.SetParent( retVal.GetComponent<RectTransform>(), Game.instance.uiManager.Canvas.transform );

        AchievementNotification.prefabQueue.Enqueue(retVal);

        return retVal;
    }

    /// <summary>
    /// Event handler: reads the award data and creates a notification only for missions that are
    /// started but not yet completed.
    /// </summary>
    public static void OnAchievementAward(EventParticipant a_participant, ClickerEvents a_event)
    {
        AchievementAwardData data = a_participant.GetDataByType<AchievementAwardData>();
        if (data.m_MissionProgress.started && !data.m_MissionProgress.completed)
        {
            AchievementNotification.Create(data);
        }
    }
}
