/*
 * Checks that a KIButton built in code runs its onClick listeners when a pointer click is executed
 * on its GameObject, and ignores the click once it is not interactable.
 */
using Platform.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace EverClicker.Tests
{
    public class KIButtonTests
    {
        [Fact]
        public void PressingAButtonRunsItsClickListenersOnlyWhileItIsInteractable()
        {
            var go = new GameObject("Buy", typeof(RectTransform));
            var button = go.AddComponent<KIButton>();
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var press = new PointerEventData(EventSystem.current);

            Assert.True(ExecuteEvents.Execute(go, press, ExecuteEvents.pointerClickHandler));
            Assert.Equal(1, clicks);

            button.interactable = false;
            // This Execute's result is not asserted; only the unchanged count shows the listener
            // did not run.
            ExecuteEvents.Execute(go, press, ExecuteEvents.pointerClickHandler);
            Assert.Equal(1, clicks);

            Object.DestroyImmediate(go);
        }
    }
}
