/*
 * Checks that EventManager.NotifyEvent delivers an event and its attached data only to handlers
 * registered for that id on the actor's EventManager. It also checks that removing the last
 * handler removes the id entirely.
 */
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
    public class ClickerEventsTests
    {
        [Fact]
        public void ARaisedEventReachesItsHandlerWithItsDataUntilUnregistered()
        {
            GameObject actor = new GameObject("actor");
            EventManager manager = actor.AddComponent<EventManager>();
            int heard = 0;
            long gold = 0;
            EventManager.EventHandler onGold = (a_participant, a_event) =>
            {
                Assert.Equal(ClickerEvents.EVENT_ON_ADD_GOLD, a_event);
                heard++;
                gold = a_participant.GetDataByType<BigIntegerData>().m_bigInteger.LongValue();
            };
            manager.RegisterForEvent(ClickerEvents.EVENT_ON_ADD_GOLD, onGold);

            EventManager.NotifyEvent(actor, ClickerEvents.EVENT_ON_ADD_GOLD, new BigIntegerData { m_bigInteger = 250 });
            // No handler is registered for this id, so heard stays at 1.
            EventManager.NotifyEvent(actor, ClickerEvents.EVENT_ON_ADD_GEM);
            Assert.Equal(1, heard);
            Assert.Equal(250, gold);

            manager.UnregisterEvent(ClickerEvents.EVENT_ON_ADD_GOLD, onGold);
            Assert.False(manager.ContainsEvent(ClickerEvents.EVENT_ON_ADD_GOLD));
            // Sent after unregistering, this event reaches no one and the count is unchanged.
            EventManager.NotifyEvent(actor, ClickerEvents.EVENT_ON_ADD_GOLD, new BigIntegerData { m_bigInteger = 5 });
            Assert.Equal(1, heard);
        }
    }
}
