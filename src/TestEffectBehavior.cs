/*
 * Applies the configured effect to a new, empty participant whenever the A key is pressed, by
 * listening for keypress events from the game's event manager between Start and OnDestroy.
 */
using UnityEngine;

using ClickerEffects;

public class TestEffectBehavior : MonoBehaviour
{
    public ClickerEffect m_effect = new ClickerEffect();

    void Start()
    {
        EventManager manager = Game.instance.GetComponent<EventManager>();
        if (manager)
        {
            manager.RegisterForEvent(ClickerEvents.EVENT_KEYPRESS, OnKeyPressEvent);
        }
    }

    void OnDestroy()
    {
        // Game.instance is tested before use here, so teardown after the game object is gone skips
        // unregistering.
        if (Game.instance)
        {
            EventManager manager = Game.instance.GetComponent<EventManager>();
            if (manager)
            {
                manager.UnregisterEvent(ClickerEvents.EVENT_KEYPRESS, OnKeyPressEvent);
            }
        }
    }
    
    protected void OnKeyPressEvent(EventParticipant a_participant,ClickerEvents a_event)
    {
        if (a_participant != null)
        {
            KeyPressData pressData = a_participant.GetDataByType<KeyPressData>();
            if (pressData != null)
            {
                EventParticipant test = new EventParticipant();
                // Both cases of the key string match; events without KeyPressData are ignored.
                if (pressData.GetKey() == "A" || pressData.GetKey() == "a")
                {
                    EffectManager.Instance().ApplyEffect(test, m_effect);
                }
            }
        }
    }
}
