/*
 * Tests how an AI enter/exit reaction system runs per-state jobs. Four job structs write to one
 * shared List<string>, each line naming the entity's index. Reactions schedules these jobs four
 * ways: a plain Schedule, a cached ScheduleFast for enters, a direct Run, and a cached
 * ScheduleFast for exits. EarlyReactions and LateReactions replace those methods with fixed log
 * lines and carry order attributes. The tests read the shared log after each Host.Update to check
 * which jobs ran, for which entities and in what order.
 */
using System.Collections.Generic;
using GGECS;
using GGECS.Systems;
using Unity.Jobs;
using Xunit;
using static BRANETEC.StateEnterExitsJobScheduler;

namespace BRANETEC.Tests
{
    struct OnWalkEnter : IJobForStateEnters<Walk>
    {
        public List<string> log;

        public void Execute(ECSEntity entity, ref Walk state, int index)
        {
            // Written through ref, the 42 lands on the entity's Walk component: the first test
            // reads it back and also sees it in the exit log.
            state.value = 42;
            log.Add($"enter Walk {entity.index}");
        }
    }

    struct OnIdleEnter : IJobForStateEnters<Idle>
    {
        public List<string> log;

        public void Execute(ECSEntity entity, ref Idle state, int index) => log.Add($"enter Idle {entity.index}");
    }

    struct OnWalkExit : IJobForStateExits<Walk>
    {
        public List<string> log;

        /// <summary>
        /// Exit jobs get the state by value, so the value shown is whatever the component held when
        /// the entity left, 42 after OnWalkEnter.
        /// </summary>
        public void Execute(ECSEntity entity, Walk state, int index) => log.Add($"exit Walk {entity.index} {state.value}");
    }

    struct OnIdleExit : IJobForStateExits<Idle>
    {
        public List<string> log;

        public void Execute(ECSEntity entity, Idle state, int index) => log.Add($"exit Idle {entity.index}");
    }

    /// <summary>
    /// A game's reaction system, using each way of scheduling enter and exit jobs.
    /// </summary>
    class Reactions : ComponentSystem, IAIEnterExitStateSystem
    {
        readonly List<string> _log;
        /// <summary>
        /// Filled only by BuildCachedEnterExitJobDatas; OnEntered and OnExited schedule from these
        /// cached datas rather than building new ones each frame.
        /// </summary>
        JobStructEnters<OnWalkEnter, Walk>.Data _walkEnters;
        JobStructExits<OnIdleExit, Idle>.Data _idleExits;

        public Reactions(List<string> log) { _log = log; }

        public virtual bool completeAllEnterExitDependencies => false;

        public void BuildCachedEnterExitJobDatas(StateEnters enters, StateExits exits)
        {
            _walkEnters = new OnWalkEnter { log = _log }.GetStateEntersData<OnWalkEnter, Walk>(enters);
            _idleExits  = new OnIdleExit { log = _log }.GetStateExitsData<OnIdleExit, Idle>(exits);
        }

        public virtual JobHandle OnEntered(StateEnters enters, JobHandle handle)
        {
            handle = new OnIdleEnter { log = _log }.Schedule<OnIdleEnter, Idle>(enters, handle);
            // Chained after the Idle enter job through handle, so the returned handle covers both
            // jobs.
            return _walkEnters.ScheduleFast(enters, handle);
        }

        public virtual JobHandle OnExited(StateExits exits, JobHandle handle)
        {
            // Run takes no handle, so this job is not part of the dependency chain returned below.
            new OnWalkExit { log = _log }.Run<OnWalkExit, Walk>(exits);
            return _idleExits.ScheduleFast(handle);
        }
    }

    [AIEnterExitSystemOrder(-1)]
    class EarlyReactions : Reactions
    {
        /// <summary>
        /// The base _log is private, so each subclass keeps its own reference to the same list.
        /// </summary>
        readonly List<string> _log;

        public EarlyReactions(List<string> log) : base(log) { _log = log; }

        public override JobHandle OnEntered(StateEnters enters, JobHandle handle) { _log.Add("early entered"); return handle; }
        public override JobHandle OnExited(StateExits exits, JobHandle handle) { _log.Add("early exited"); return handle; }
    }

    [AIEnterExitSystemOrder(3)]
    class LateReactions : EarlyReactions
    {
        readonly List<string> _log;

        public LateReactions(List<string> log) : base(log) { _log = log; }

        public override bool completeAllEnterExitDependencies => true;
        public override JobHandle OnEntered(StateEnters enters, JobHandle handle) { _log.Add("late entered"); return handle; }
        public override JobHandle OnExited(StateExits exits, JobHandle handle) { _log.Add("late exited"); return handle; }
    }

    public class EnterExitTests
    {
        [Fact]
        public void EnterAndExitJobsRunOnceForEachEntityThatEnteredOrLeftTheirState()
        {
            var log  = new List<string>();
            // Reactions is created in the beforeStart callback, so it exists before world.Start.
            var host = new Host(0.25f, h => h.world.CreateSystem<Reactions>(log));
            var fsm  = new FSMDesc(500);
            var idle = Host.State(501, new Idle());
            var walk = Host.State(502, new Walk());
            fsm.AddState(idle);
            fsm.AddState(walk);
            fsm.AddState(StateDesc.GetExitState());
            fsm.AddTransition(Host.After(0.25f), idle, walk);
            fsm.AddTransition(Host.After(0.25f), walk, fsm.states[2]);
            var id = host.ai.AddFSM(fsm);
            host.Spawn(id);
            var second = host.Spawn(id);

            // Frame one only enters Idle for both entities. On frame two, 0.25 s later, the
            // After(0.25) transition passes, so both Idle exits are logged before both Walk
            // enters. Frame three leaves Walk for the exit state.
            host.Update();
            Assert.Equal(new[] { "enter Idle 0", "enter Idle 1" }, log);
            log.Clear();
            host.Update();
            Assert.Equal(new[] { "exit Idle 0", "exit Idle 1", "enter Walk 0", "enter Walk 1" }, log);
            Assert.Equal(42, host.world.entityManager.GetComponent<Walk>(second).value);
            log.Clear();
            host.Update();
            Assert.Equal(new[] { "exit Walk 0 42", "exit Walk 1 42" }, log);
        }

        [Fact]
        public void SystemsRunInTheOrderOfTheirAttributeExitsBeforeEnters()
        {
            var log  = new List<string>();
            var host = new Host(0.25f, h =>
            {
                // Created latest-first, yet the expected log follows the attribute values -1 then
                // 3, with every exit line before every enter line. Reactions adds nothing because
                // no entity runs a machine here.
                h.world.CreateSystem<LateReactions>(log);
                h.world.CreateSystem<Reactions>(log);
                h.world.CreateSystem<EarlyReactions>(log);
            });

            host.Update();
            Assert.Equal(new[] { "early exited", "late exited", "early entered", "late entered" }, log);
        }
    }
}
