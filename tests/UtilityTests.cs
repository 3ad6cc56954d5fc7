/*
 * Checks utility-based state choice. The static constructor registers two int parameters, a global
 * mode and an entity-keyed one, which IntEquals considerations then read by name. Each test builds
 * a UtilityDesc of deciders, states and weighted evaluators, sets parameters between frames, and
 * asserts which state component the entity has. The tests cover nested deciders, default and exit
 * states, score arithmetic, sticky completable states and machine-parameter considerations.
 */
using System;
using GGECS.Parameters;
using Xunit;

namespace BRANETEC.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Registered in the static constructor before any test here runs; values are set through
        /// host.SetGlobal or the ParameterSystem.
        /// </summary>
        static readonly ECSParameterId Mode, Other;

        static UtilityTests()
        {
            Mode  = ECSParameterIdDatabase.Register("test.utility.mode", ECSParameterValueType.Int, ECSParameterKeyType.Global);
            Other = ECSParameterIdDatabase.Register("test.utility.other", ECSParameterValueType.Int, ECSParameterKeyType.EntityCompound);
        }

        [Fact]
        public void TheBestEvaluatorPicksTheStateThroughNestedDecidersWithADefaultAndAnExit()
        {
            var host    = new Host();
            var utility = new UtilityDesc(200);
            var decider = new UtilityDescDecider();
            var nested  = new UtilityDescDecider();
            utility.AddDecider(decider);
            utility.AddDecider(nested);
            var walk = Host.State(201, new Walk());
            var run  = Host.State(202, new Run());
            var idle = Host.State(203, new Idle());
            var exit = StateDesc.GetExitState();
            utility.AddState(walk);
            utility.AddState(run);
            utility.AddState(idle);
            utility.AddState(exit);
            // Idle is the decider's fallback: with no mode set, every IntEquals consideration
            // scores its missing score of 0, so the first frame picks Idle.
            utility.SetDefaultState(decider, idle);
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.utility.mode", 1)), decider, walk);
            // An evaluator can target a decider instead of a state; mode 2 hands the choice to
            // nested, whose only evaluator leads to run.
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.utility.mode", 2)), decider, nested);
            utility.AddEvaluator(Host.Evaluator(), nested, run);
            // Mode 3 picks the exit state, which leaves no state component and sets isExitState.
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.utility.mode", 3)), decider, exit);
            var entity = host.Spawn(host.ai.AddUtility(utility));

            host.Update();
            Assert.True(host.Has<Idle>(entity));
            host.SetGlobal(Mode, 1);
            host.Update();
            Assert.True(host.Has<Walk>(entity));
            Assert.False(host.Has<Idle>(entity));
            host.SetGlobal(Mode, 2);
            host.Update();
            Assert.True(host.Has<Run>(entity));
            Assert.False(host.Has<Walk>(entity));
            host.SetGlobal(Mode, 3);
            host.Update();
            Assert.False(host.Has<Run>(entity));
            Assert.True(host.Controller(entity).machines[0].stateId.isExitState);
        }

        [Theory]
        [InlineData(0.68f, true)]
        [InlineData(0.69f, false)]
        public void AnEvaluatorScoresItsCompensatedProductTimesItsWeight(float rivalWeight, bool firstWins)
        {
            // Two considerations of 0.5 give 0.25 + 0.375 * 0.25 = 0.34375, times weight 2.
            var host    = new Host();
            var utility = new UtilityDesc(210);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            utility.AddState(Host.State(211, new Walk()));
            utility.AddState(Host.State(212, new Run()));
            var half  = new UtilityDescRandomConsideration { minValue = 0.5f, maxValue = 0.5f };
            var first = Host.Evaluator(half, half);
            // Rival has no considerations and scores just its weight, so first's 0.6875 beats 0.68
            // but loses to 0.69.
            first.weight = 2;
            var rival = Host.Evaluator();
            rival.weight = rivalWeight;
            utility.AddEvaluator(first, decider, utility.states[0]);
            utility.AddEvaluator(rival, decider, utility.states[1]);
            var entity = host.Spawn(host.ai.AddUtility(utility));

            host.Update();
            Assert.Equal(firstWins, host.Has<Walk>(entity));
            Assert.Equal(!firstWins, host.Has<Run>(entity));
        }

        [Fact]
        public void AnIncompleteStateHoldsUntilBeatenByItsStickyScoreOrUntilItCompletes()
        {
            var host    = new Host();
            var utility = new UtilityDesc(220);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            // Chore makes the state completable; while it is not completed, it stays chosen unless
            // another evaluator scores above 0.8.
            var sticky = new StateDesc(221) { stickyScore = 0.8f };
            sticky.AddCompletableStateComponent(new Chore());
            utility.AddState(sticky);
            utility.AddState(Host.State(222, new Run()));
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.utility.mode", 11)), decider, sticky);
            // Run's evaluator scores 0.9 when the entity's test.utility.other equals 1 and 0.5
            // otherwise, which is also its missing score.
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.utility.other", 1, 0.9f, 0.5f)), decider, utility.states[1]);
            var id       = host.ai.AddUtility(utility);
            var beaten   = host.Spawn(id);
            var finished = host.Spawn(id);

            host.SetGlobal(Mode, 11);
            host.Update();
            // Frame one picks sticky, with 1 against 0.5. With the mode reset, sticky scores 0,
            // but run's 0.5 is below 0.8, so both entities keep Chore.
            host.SetGlobal(Mode, 0);
            host.Update();
            Assert.True(host.Has<Chore>(beaten));
            Assert.True(host.Has<Chore>(finished));

            var one = new ECSParameter();
            one.SetInt(1);
            // beaten now scores 0.9 for run, above the sticky 0.8. finished has its Chore marked
            // completed, so run's 0.5 is enough.
            host.world.GetSystem<ParameterSystem>().SetEntityParameter(beaten, Other, one);
            var controller = host.Controller(finished);
            controller.SetCompleted(host.world.entityManager.GetComponent<Chore>(finished));
            host.world.entityManager.SetComponent(finished, controller);
            host.Update();
            Assert.True(host.Has<Run>(beaten));
            Assert.True(host.Has<Run>(finished));
        }

        [Fact]
        public void AnEvaluatorWithNeitherStateNorDeciderMakesAddUtilityThrow()
        {
            var host    = new Host();
            var utility = new UtilityDesc(230);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            // The cast picks the StateDesc overload with no target, and AddUtility rejects it when
            // the description is added.
            utility.AddEvaluator(Host.Evaluator(), decider, (StateDesc)null);

            Assert.Throws<InvalidOperationException>(() => host.ai.AddUtility(utility));
        }

        [Fact]
        public void ConsiderationsOnMachineParametersDriveTheChoice()
        {
            // The state sets the bool it is chosen on, so the rival wins on the next frame.
            var host    = new Host();
            var utility = new UtilityDesc(240);
            utility.SetParameterValueType(0, ECSParameterValueType.Bool);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            var walk = Host.State(241, new Walk());
            walk.AddBoolParameterSet(0, true);
            utility.AddState(walk);
            utility.AddState(Host.State(242, new Run()));
            // Reads machine slot 0, the bool that walk sets. Unset, it reads false and scores 1,
            // which beats rival's 0.5; once walk sets it true, it scores 0.2 and loses.
            var flag = new UtilityDescBoolConsideration { parameterDesc = new ParameterDesc { isDatabaseParameter = false }, falseScore = 1, trueScore = 0.2f };
            var rival = Host.Evaluator();
            rival.weight = 0.5f;
            utility.AddEvaluator(Host.Evaluator(flag), decider, walk);
            utility.AddEvaluator(rival, decider, utility.states[1]);
            var entity = host.Spawn(host.ai.AddUtility(utility));

            host.Update();
            Assert.True(host.Has<Walk>(entity));
            host.Update();
            Assert.True(host.Has<Run>(entity));
        }
    }
}
