/*
 * Drives Runnable coroutines frame by frame through EngineLoop. A log that the routines append to
 * shows how far each one has got, and TrackedCount shows how many routines the tag still holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
    public class RunnableTests
    {
        private static IEnumerator Steps(List<string> a_log)
        {
            a_log.Add("start");
            yield return null;
            a_log.Add("next frame");
            yield return new WaitForSeconds(0.5f);
            a_log.Add("after wait");
            yield return Inner(a_log);
            a_log.Add("end");
        }

        private static IEnumerator Inner(List<string> a_log)
        {
            yield return null;
            a_log.Add("inner");
        }

        [Fact]
        public void ARunnableStepsThroughFramesWaitsAndNestedRoutinesThenStopsBeingTracked()
        {
            List<string> log = new List<string>();
            Runnable.Run(Steps(log), "RunnableTest");
            // Run executes the routine up to its first yield at once, before any frame runs.
            Assert.Equal(new[] { "start" }, log);
            Assert.Equal(1, Runnable.TrackedCount("RunnableTest"));

            EngineLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "start", "next frame" }, log);
            // The wait began on the previous frame, so three 0.1-second frames cover only 0.3 of
            // its 0.5 seconds.
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame(0.1f);
            Assert.DoesNotContain("after wait", log);

            // This loop stops as soon as the tag tracks nothing, with ten frames as its bound; the
            // nested routine's step lands between "after wait" and "end".
            for (int i = 0; i < 10 && Runnable.TrackedCount("RunnableTest") > 0; i++) EngineLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "start", "next frame", "after wait", "inner", "end" }, log);
            Assert.Equal(0, Runnable.TrackedCount("RunnableTest"));
        }

        [Fact]
        public void ACancelledRunnableRunsNoFurtherStep()
        {
            List<string> log = new List<string>();
            Runnable.Run(Steps(log), "RunnableCancel");
            Runnable.Cancel("RunnableCancel");
            // Cancel drops the tag's routine at once, so the log keeps only the step that Run
            // already executed.
            Assert.Equal(0, Runnable.TrackedCount("RunnableCancel"));
            for (int i = 0; i < 10; i++) EngineLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "start" }, log);
        }
    }
}
