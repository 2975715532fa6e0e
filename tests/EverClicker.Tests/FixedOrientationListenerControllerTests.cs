/*
 * Checks that FixedOrientationListenerController keeps its world yaw at the set angle each frame
 * by adjusting its local rotation against the parent's turn.
 */
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
    public class FixedOrientationListenerControllerTests
    {
        [Fact]
        public void EachFrameTheListenerTakesBackItsWorldAnglesAfterTheParentTurned()
        {
            GameObject rig = new GameObject("Listener Rig");
            GameObject listener = new GameObject("Listener");
            listener.transform.SetParent(rig.transform);
            listener.AddComponent<FixedOrientationListenerController>().SetFixedOrientation(new Vector3(0f, 90f, 0f));

            // With the parent at 30 the local yaw becomes 90 - 30 = 60; at 80 it becomes 10.
            rig.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
            EngineLoop.RunFrame(1f / 30f);
            Assert.Equal(90f, listener.transform.eulerAngles.y, 3);
            Assert.Equal(60f, listener.transform.localEulerAngles.y, 3);

            rig.transform.rotation = Quaternion.Euler(0f, 80f, 0f);
            EngineLoop.RunFrame(1f / 30f);
            Assert.Equal(90f, listener.transform.eulerAngles.y, 3);
            Assert.Equal(10f, listener.transform.localEulerAngles.y, 3);
        }
    }
}
