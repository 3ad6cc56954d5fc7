/*
 * Tests for the AI layer of the GGECS world: resetting every AI, saving and loading a world
 * mid-run, and limiting updates to entities from a custom query. Each test builds a fresh Host,
 * registers machine descriptions with its ai, spawns entities from the returned ids, and then
 * checks state components or controller data after calls to Update.
 */
using System.Collections.Generic;
using GGECS;
using Unity.Jobs;
using Xunit;

namespace BRANETEC.Tests
{
    /// <summary>
    /// Empty marker component. Only entities that carry it match the query installed in the last
    /// test.
    /// </summary>
    public struct SimActive : IECSComponent { }

    public class WorldTests
    {
        [Fact]
        public void ResettingAllAIsLeavesTheFirstMachineInItsEnterStateWithoutStateComponents()
        {
            // Machine 610 has a single Idle state (611) that owns child machine 600, whose single
            // state (601) is Run. Both machines are registered before the entity is spawned.
            var host  = new Host();
            var child = new FSMDesc(600);
            child.AddState(Host.State(601, new Run()));
            var fsm = new FSMDesc(610);
            var a   = Host.State(611, new Idle());
            a.AddChildMachine(child);
            fsm.AddState(a);
            host.ai.AddFSM(child);
            var entity = host.Spawn(host.ai.AddFSM(fsm));
            host.Update(2);
            Assert.True(host.Has<Idle>(entity) && host.Has<Run>(entity));

            // The reset is a scheduled job. Complete blocks until it has run, so the controller
            // read below already shows the reset.
            host.ai.ScheduleResetAllAIs(default).Complete();
            var controller = host.Controller(entity);
            Assert.Equal(1, controller.machines.Count);
            // After the reset only the top machine remains, sitting in its enter state. The child
            // machine and both state components are gone until the next update re-enters them.
            Assert.True(controller.machines[0].stateId.isEnterState);
            Assert.Equal(new FSMId(610), controller.machines[0].GetFSMId());
            Assert.False(host.Has<Idle>(entity) || host.Has<Run>(entity));

            host.Update();
            Assert.True(host.Has<Idle>(entity) && host.Has<Run>(entity));
        }

        /// <summary>
        /// Entities that pick Walk or Run at random each frame, and one whose state records its
        /// entry frame.
        /// </summary>
        static (Host host, List<ECSEntity> pickers, ECSEntity recorder) Build()
        {
            var host    = new Host();
            var utility = new UtilityDesc(620);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            utility.AddState(Host.State(621, new Walk()));
            utility.AddState(Host.State(622, new Run()));
            // Each state gets its own random consideration capped at 1, so which state wins each
            // frame depends only on the random sequence.
            utility.AddEvaluator(Host.Evaluator(new UtilityDescRandomConsideration { maxValue = 1 }), decider, utility.states[0]);
            utility.AddEvaluator(Host.Evaluator(new UtilityDescRandomConsideration { maxValue = 1 }), decider, utility.states[1]);
            var id = host.ai.AddUtility(utility);
            var pickers = new List<ECSEntity>();
            for (int i = 0; i < 4; i++)
                pickers.Add(host.Spawn(id));

            var fsm = new FSMDesc(630);
            // Parameter slot 0 is the one the load test reads back, to see whether the AI frame
            // survived serialization.
            fsm.SetFrameParameter(0);
            var recording = new StateDesc(631);
            recording.AddFrameParameterSet(0);
            fsm.AddState(recording);
            return (host, pickers, host.Spawn(host.ai.AddFSM(fsm)));
        }

        static string Picks(Host host, List<ECSEntity> pickers, int frames)
        {
            var picks = "";
            for (int i = 0; i < frames; i++)
            {
                host.Update();
                // Appends one letter per picker per frame, so 12 frames with four pickers give 48
                // letters. Comparing the strings compares every pick in order.
                pickers.ForEach(e => picks += host.Has<Walk>(e) ? "W" : "R");
            }

            return picks;
        }

        [Fact]
        public void ALoadedWorldContinuesTheAIFrameAndTheRandomSeed()
        {
            var saved = Build();
            saved.host.Update(5);
            byte[] save = saved.host.world.Serialize();

            // Built the same way as the saved world, then overwritten by the save before it runs
            // any update. The third world is never loaded and serves as the control.
            var loaded = Build();
            loaded.host.world.Deserialize(save);
            var fresh = Build();

            string picks = Picks(saved.host, saved.pickers, 12);
            Assert.Equal(picks, Picks(loaded.host, loaded.pickers, 12));
            // The control starts from an earlier point in the random sequence, so its picks
            // differ. That shows the match above comes from the loaded seed.
            Assert.NotEqual(picks, Picks(fresh.host, fresh.pickers, 12));
            Assert.Equal(5, loaded.host.Controller(loaded.recorder).machines[0].parameters[0].AsInt());
            Assert.Equal(0, fresh.host.Controller(fresh.recorder).machines[0].parameters[0].AsInt());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OnlyEntitiesOfTheSimulationActiveQueryAdvance(bool useQuery)
        {
            var host = new Host(0.25f, h =>
            {
                if (useQuery)
                    h.ai.SetCreateSimActiveEntityQueryDelegate(() => h.world.entityManager.CreateDefaultEntityQuery(
                        CompType.ReadWrite<AIControllerComp>(), CompType.ReadOnly<SimActive>()));
            });
            var fsm = new FSMDesc(640);
            fsm.AddState(Host.State(641, new Idle()));
            var id       = host.ai.AddFSM(fsm);
            var active   = host.Spawn(id);
            var inactive = host.Spawn(id);
            host.world.entityManager.SetComponent(active, new SimActive());

            host.Update();
            Assert.True(host.Has<Idle>(active));
            // Without the query both entities advance; with it, only the marked one does.
            Assert.Equal(!useQuery, host.Has<Idle>(inactive));
        }
    }
}
