using UnityEngine;
using System.Collections.Generic;
using Platform.Utility;

namespace Instruction
{
    /// <summary>
    /// Holds at most one running popup sequence plus a list of queued ones; only one sequence
    /// advances as active at a time, and queue order decides which ready sequence wins.
    /// </summary>
    public class TutorialManager : MonoSingleton<TutorialManager>
    {
        #region Instanced Public Functions

        #region Virtuals

        /// <summary>
        /// Returns whether the TutorialManager should update the tutorial sequencers
        /// </summary>
        public virtual bool CanUpdateTutorials()
        {
            return true;
        }

        /// <summary>
        /// Manager-overrideable function to mark a tutorial id complete
        /// </summary>
        public virtual void MarkTutorialComplete(int a_tutorialID)
        {
                    
        }

        /// <summary>
        /// Manager-overrideable function to mark a popup sequence container finished playing
        /// </summary>
        public virtual void MarkTutorialComplete(PopupSequenceController a_tutorial)
        {
        }

        /// <summary>
        /// Manager-overrideable function to return whether a tutorial id has been marked complete
        /// </summary>
        public virtual bool IsTutorialComplete(int a_tutorialID)
        {
            return false;
        }

        /// <summary>
        /// Manager-overrideable function to return the default transform to use as the popup parent transform
        /// </summary>
        public virtual Transform GetDefaultPopupParentTransform()
        {
            return null;
        }
        #endregion

        #endregion

        #region Public Functions


        public int QueuedTutorialCount
        {
            get { return m_startableTutorialPopups == null ? 0 : m_startableTutorialPopups.Count; }
        }
        /// <summary>
        /// Update manager's first tutorial popup and pull tutorials off of the queue if they are able to appear/be ready
        /// </summary>
        public virtual void Update()
        {
            // When this returns false neither the active popup nor the queued ones are ticked, so
            // queued sequences cannot start either.
            if (!CanUpdateTutorials())
            {
                return;
            }
            if (m_activePopup != null)
            {
                m_activePopup.UpdateSequence();
                if (m_activePopup.State == PopupSequenceController.SequeunceState.Completed ||
                    m_activePopup.State == PopupSequenceController.SequeunceState.Cancelled)
                {
                    // Completion is reported through the singleton instance rather than this
                    // object, so an override on the registered instance receives it.
                    MonoSingleton<TutorialManager>.Instance.MarkTutorialComplete(m_activePopup);
                    m_activePopup = null;
                }
            }
            // Not an else: a popup that just finished frees the slot so a queued one can start in
            // the same frame.
            if (m_activePopup == null)
            {
                if (m_startableTutorialPopups.Count > 0)
                {
                    // Every queued sequence before the first started one is updated this frame;
                    // those after it are not. The list is only modified after the loop, since
                    // removing inside foreach would throw.
                    foreach (var t in m_startableTutorialPopups)
                    {
                        t.UpdateSequence();
                        if (t.HasStarted())
                        {
                            m_activePopup = t;
                            break;
                        }
                    }
                    if (m_activePopup != null)
                    {
                        m_startableTutorialPopups.Remove(m_activePopup);
                    }
                }
            }
        }



        /// <summary>
        /// Clear active tutorials.
        /// </summary>
        public void ClearActiveTutorials()
        {
            m_activePopup = null;
            m_startableTutorialPopups.Clear();

            // Besides the queue, this removes every container in the scene, including ones never
            // added here.
            EverClickerPopupSequenceContainer[] tutorialContainers = FindObjectsOfType<EverClickerPopupSequenceContainer>();
            for (int i = 0; i < tutorialContainers.Length; i++)
            {
                if (tutorialContainers[i] != null)
                {
                    Destroy(tutorialContainers[i].gameObject);
                }
            }

            // Looks up the overlay by its instantiated clone name, so a renamed prefab would be
            // left behind.
            GameObject darkScreen = GameObject.Find("UIFloatingDarkScreen(Clone)");
            if (darkScreen != null)
            {
                Destroy(darkScreen.gameObject);
            }
        }

        /// <summary>
        /// Add a popup container to the queue.
        /// </summary>
        public bool AddPopup(PopupSequenceController a_popupControl)
        {
            // Rejects a controller already queued or running, and any with the same ID as a queued
            // one; an active popup with a matching ID but a different object is still accepted.
            if (m_startableTutorialPopups.Contains(a_popupControl) || m_activePopup == a_popupControl)
            {
                return false;
            }
            foreach (var t in m_startableTutorialPopups)
            {
                if (t.ID == a_popupControl.ID)
                {
                    return false;
                }
            }
            // Initialization is started only once; controllers past the uninitialized state are
            // queued as they are.
            if (a_popupControl.State == PopupSequenceController.SequeunceState.Dormant)
            {
                a_popupControl.BeginInitialization();
            }
            m_startableTutorialPopups.Add(a_popupControl);
            return true;
        }

        /// <summary>
        /// Called in the PopupSequenceContainer's OnDestroy when a tutorial has been cancelled.
        /// </summary>
        public void HandleUIPopupContainerDestroyed(PopupSequenceController a_popupControl)
        {
            // A controller is either active or queued, never both, so only one of the two needs
            // clearing.
            if (m_activePopup == a_popupControl)
            {
                m_activePopup = null;
            }
            else if (m_startableTutorialPopups.Contains(a_popupControl))
            {
                m_startableTutorialPopups.Remove(a_popupControl);
            }
        }
        
        /// <summary>
        /// Is a tutorial popup is active?
        /// </summary>
        public bool TutorialPopupActive()
        {
            return m_activePopup != null;
        }
        #endregion

        #region Instanced Private Types

        protected override bool DestroyGameObjectOnQuit
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Instanced Private Member Variables
        protected PopupSequenceController m_activePopup =  null;
        protected List<PopupSequenceController> m_startableTutorialPopups = new List<PopupSequenceController>();
        #endregion
    }
}
