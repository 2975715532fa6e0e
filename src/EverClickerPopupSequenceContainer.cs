/*
 * Creates a popup controller on start when none is assigned, parents its popups to this object,
 * registers cleanup and hands it to the tutorial manager. If the manager refuses it, the object is
 * destroyed. Every frame it keeps itself as the last child of its parent.
 */
using UnityEngine;
using System;
using Instruction;

[Serializable]
public class EverClickerPopupSequenceContainer : UIPopupSequenceContainer
{
    public ClickerTutorialEvents m_triggerEvent;
    public bool m_allowDuringBossBattles;
    public bool m_DisableTutorial;
    public bool m_loadBeforeNewGameWorld;
    public float m_bossBattleGracePeriod = 0.5f;
    public bool m_pausesGameplay = true;

    public override void Start()
    {
        // A controller that is already assigned is kept as is, so it does not get m_triggerEvent.
        if (m_controller == null)
        {
            m_controller = new EverClickerUIPopupController(m_sequenceParams, m_pausesGameplay);
            
            EverClickerUIPopupController everclickerController = m_controller as EverClickerUIPopupController;
            if (everclickerController != null)
            {
                everclickerController.TriggerEvent = m_triggerEvent;
            }
        }

        m_controller.PopupParentTransform = transform;
        m_controller.RegisterCleanupCallback(OnCleanupSequence);

        // A false result from AddPopup means the tutorial manager refused the controller, and this
        // object is removed.
        if (!Platform.Utility.MonoSingleton<TutorialManager>.Instance.AddPopup(m_controller))
        {
            Destroy(gameObject);
        }
    }

    public void Update()
    {
        int siblingIndex = transform.GetSiblingIndex();
        // The object is moved only when it is not already the last child.
        if (siblingIndex < transform.parent.childCount - 1)
        {
            transform.SetAsLastSibling();
        }
    }
}
