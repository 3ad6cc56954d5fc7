/*
 * Checks finite state machine stepping. Each test builds an FSMDesc with Host helpers, spawns
 * entities that run it, and advances whole frames. It then asserts which state components the
 * entity carries or what the controller's current state id is.
 */
using Xunit;

namespace BRANETEC.Tests
{
    public class FSMTests
    {
        [Fact]
        public void StateComponentsFollowTheMachineThroughDurationsToTheExit()
        {
            var host = new Host(0.25f);
            var fsm  = new FSMDesc(1);
            var idle = Host.State(1, new Idle());
            var walk = Host.State(2, new Walk());
            var exit = StateDesc.GetExitState();
            fsm.AddState(idle);
            fsm.AddState(walk);
            fsm.AddState(exit);
            fsm.AddTransition(Host.After(0.5f), idle, walk);
            fsm.AddTransition(Host.After(0.25f), walk, exit);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            // The first frame only enters the starting state, Idle.
            host.Update();
            Assert.True(host.Has<Idle>(entity));
            Assert.False(host.Has<Walk>(entity));

            // 0.25 s in the state is short of 0.5; 0.5 is enough.
            host.Update();
            Assert.True(host.Has<Idle>(entity));
            host.Update();
            Assert.False(host.Has<Idle>(entity));
            Assert.True(host.Has<Walk>(entity));

            // Walk was entered on the previous frame; After(0.25) lets it reach the exit state,
            // which adds no state component, so both components are gone.
            host.Update(2);
            Assert.False(host.Has<Idle>(entity));
            Assert.False(host.Has<Walk>(entity));
            Assert.True(host.Controller(entity).machines[0].stateId.isExitState);
        }

        [Fact]
        public void TheFirstPassingTransitionInListOrderWins()
        {
            var host = new Host();
            var fsm  = new FSMDesc(2);
            var idle = Host.State(11, new Idle());
            var walk = Host.State(12, new Walk());
            var run  = Host.State(13, new Run());
            fsm.AddState(idle);
            fsm.AddState(walk);
            fsm.AddState(run);
            // Frame two tries Idle's transitions in list order: After(1) fails, then After(0) to
            // Run passes and ends the search. The later passing transition to Walk is never taken.
            fsm.AddTransition(Host.After(1f), idle, walk);
            fsm.AddTransition(Host.After(0f), idle, run);
            fsm.AddTransition(Host.After(0f), idle, walk);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            host.Update(2);
            Assert.True(host.Has<Run>(entity));
            Assert.False(host.Has<Walk>(entity));
        }

        [Fact]
        public void AddingAnFSMUnderARegisteredIdKeepsTheFirstDescription()
        {
            var host   = new Host();
            var first  = new FSMDesc(3);
            first.AddState(Host.State(21, new Idle()));
            var second = new FSMDesc(3);
            second.AddState(Host.State(22, new Walk()));

            var id = host.ai.AddFSM(first);
            // A second description with the same FSMDesc id 3 returns the same FSMId. The entity
            // still gets state 21's Idle, not the second description's Walk.
            Assert.Equal(id, host.ai.AddFSM(second));
            var entity = host.Spawn(id);

            host.Update();
            Assert.True(host.Has<Idle>(entity));
            Assert.False(host.Has<Walk>(entity));
        }
    }
}
