/*
 * A scene component that turns its inspector-set PopupSequenceParams into a
 * PopupSequenceController and hands it to the TutorialManager on Start. When the controller
 * reports cleanup, it destroys itself and its GameObject.
 */
using UnityEngine;
using Platform.Utility;

namespace Instruction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public class UIPopupSequenceContainer : MonoBehaviour
    {
        [HideInInspector]
        protected PopupSequenceController m_controller;

        public PopupSequenceParams m_sequenceParams = new PopupSequenceParams();

        public PopupSequenceController Controller
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        /// <summary>
        /// Skipped when no TutorialManager instance exists. After OnCleanupSequence, m_controller
        /// is null and the manager receives null.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (MonoSingleton<TutorialManager>.HasInstance)
            {
                MonoSingleton<TutorialManager>.Instance.HandleUIPopupContainerDestroyed(m_controller);
            }
        }

        public virtual void Start()
        {
            // A controller assigned through Controller before Start is kept; only an empty slot
            // gets a new one built from m_sequenceParams.
            if (m_controller == null)
            {
                m_controller = new PopupSequenceController(m_sequenceParams);
            }
            // Popups for this sequence open under this object's transform instead of the manager's
            // default parent.
            m_controller.PopupParentTransform = transform;
            m_controller.RegisterCleanupCallback(OnCleanupSequence);
            MonoSingleton<TutorialManager>.Instance.AddPopup(m_controller);
        }

        protected void OnCleanupSequence()
        {
            // Cleared before destruction, so the OnDestroy triggered next reports a null
            // controller.
            m_controller = null;

            GameObject gObject = gameObject;
            Destroy(this);
            Destroy(gObject);
        }

        public bool CanCompleteInitialization()
        {
            foreach (PopupCondition condition in m_sequenceParams.StartConditions)
            {
                if (!condition.CanConditionStart())
                {
                    return false;
                }
            }

            return true;
        }

        public bool ShouldShowTutorial()
        {
            // An ID of 0 always shows; any other ID shows only until the manager records it
            // complete.
            return m_sequenceParams.ID == 0 || !MonoSingleton<TutorialManager>.Instance.IsTutorialComplete(m_sequenceParams.ID);
        }
    }
}
