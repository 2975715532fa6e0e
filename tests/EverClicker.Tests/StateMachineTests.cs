/*
 * Builds a StateMachine from three kinds of state: a Delegates state with enter and exit
 * callbacks, a Chain whose steps advance on an event, and a plain State. It then posts events and
 * checks which state is reached and the order in which the callbacks logged.
 */
using System.Collections.Generic;
using Xunit;

namespace EverClicker.Tests
{
    public class StateMachineTests
    {
        private enum Ev { GO, SUCCESS, STOP }
        private enum St { IDLE, LOADING, DONE }

        [Fact]
        public void MachineStepsThroughItsStatesAndAChainRunsItsStepsInOrder()
        {
            List<string> log = new List<string>();
            StateMachine<Ev, St> sm = new StateMachine<Ev, St>();
            // IDLE logs on enter and on exit, and GO moves it to LOADING while running the
            // transition's action.
            sm.Add(new StateMachine<Ev, St>.Delegates(St.IDLE, () => log.Add("enter idle"), null, () => log.Add("exit idle"))
                .Add(Ev.GO, St.LOADING, () => log.Add("go")));
            sm.Add(new StateMachine<Ev, St>.Chain(St.LOADING, Ev.SUCCESS)
                .Add(() => log.Add("step 1"))
                .Add(() => log.Add("step 2"))
                .Add(Ev.SUCCESS, St.DONE));
            sm.Add(new StateMachine<Ev, St>.State(St.DONE));

            sm.SetState(St.IDLE);
            Assert.True(sm.IsInState(St.IDLE));
            // Post returns false for an event that the current state has no transition for.
            Assert.False(sm.Post(Ev.STOP));

            Assert.True(sm.Post(Ev.GO));
            Assert.True(sm.IsInState(St.LOADING));
            Assert.Equal(Ev.GO, sm.GetEvent());

            // The first SUCCESS moves the chain to its second step; the second leaves the chain.
            Assert.True(sm.Post(Ev.SUCCESS));
            Assert.True(sm.IsInState(St.LOADING));
            Assert.True(sm.Post(Ev.SUCCESS));
            Assert.True(sm.IsInState(St.DONE));
            // "exit idle" is logged before the GO action, and the two chain steps follow in the
            // order they were added.
            Assert.Equal(new[] { "enter idle", "exit idle", "go", "step 1", "step 2" }, log);

            sm.SetDone();
            Assert.Equal(SMStatus.DONE, sm.GetStatus());
        }

        [Fact]
        public void SetDoneExitsTheLiveState()
        {
            List<string> log = new List<string>();
            StateMachine<Ev, St> sm = new StateMachine<Ev, St>();
            sm.Add(new StateMachine<Ev, St>.Delegates(St.IDLE, () => log.Add("enter idle"), null, () => log.Add("exit idle")));

            sm.SetState(St.IDLE);
            // SetDone runs the exit callback of the state the machine is in.
            sm.SetDone();
            Assert.Equal(new[] { "enter idle", "exit idle" }, log);
        }
    }
}
