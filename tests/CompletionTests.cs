/*
 * Checks when a state counts as complete: only once every completable component in it is done, as
 * an FSM Complete transition and a utility complete consideration both see it. Completing a
 * component of a state that no machine runs any more throws.
 */
using System;
using Xunit;

namespace BRANETEC.Tests
{
    public class CompletionTests
    {
        [Fact]
        public void AStateCompletesOnceEveryCompletableComponentIsDoneAndReentersItselfAfresh()
        {
            var host = new Host();
            var fsm  = new FSMDesc(400);
            var a    = new StateDesc(401);
            a.AddCompletableStateComponent(new Chore());
            a.AddStateComponent(new Walk());
            a.AddCompletableStateComponent(new Errand());
            fsm.AddState(a);
            // Complete leads from a back to a, so completion re-enters the state and its
            // components are made anew.
            fsm.AddTransition(Host.When(new FSMDescCondition { conditionType = FSMConditionType.Complete }), a, a);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            host.Update();
            // SetComponent replaces the whole component, so completeFor is copied across and only
            // progress changes.
            host.world.entityManager.SetComponent(entity, new Chore { progress = 5, completeFor = host.world.entityManager.GetComponent<Chore>(entity).completeFor });
            host.Complete<Chore>(entity);
            // Errand is still open, so a stays and Chore keeps its progress of 5.
            host.Update();
            Assert.Equal(5, host.world.entityManager.GetComponent<Chore>(entity).progress);

            host.Complete<Errand>(entity);
            // Both done: a re-enters, Chore comes back with progress 0, the machine's complete
            // flag is cleared and Walk is present again.
            host.Update();
            Assert.Equal(0, host.world.entityManager.GetComponent<Chore>(entity).progress);
            Assert.False(host.Controller(entity).machines[0].isComplete);
            Assert.True(host.Has<Walk>(entity));
        }

        [Fact]
        public void AUtilityCompleteConsiderationSeesTheStateComplete()
        {
            var host    = new Host();
            var utility = new UtilityDesc(410);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            var chore = new StateDesc(411);
            chore.AddCompletableStateComponent(new Chore());
            utility.AddState(chore);
            utility.AddState(Host.State(412, new Run()));
            // chore scores 1 while current and not complete but 0 once complete, so the rival's
            // 0.5 wins only after completion.
            var complete = new UtilityDescCompleteConsideration { state = chore, notCurrentStateScore = 1, stateNotCompleteScore = 1, stateCompleteScore = 0 };
            var rival = Host.Evaluator();
            rival.weight = 0.5f;
            utility.AddEvaluator(Host.Evaluator(complete), decider, chore);
            utility.AddEvaluator(rival, decider, utility.states[1]);
            var entity = host.Spawn(host.ai.AddUtility(utility));

            host.Update(2);
            Assert.True(host.Has<Chore>(entity));
            host.Complete<Chore>(entity);
            host.Update();
            Assert.True(host.Has<Run>(entity));
            Assert.False(host.Has<Chore>(entity));
        }

        [Fact]
        public void CompletingAComponentOfAStateThatNoMachineRunsThrows()
        {
            var host = new Host();
            var fsm  = new FSMDesc(420);
            var a    = new StateDesc(421);
            a.AddCompletableStateComponent(new Chore());
            fsm.AddState(a);
            fsm.AddState(new StateDesc(422));
            fsm.AddTransition(Host.After(0), a, fsm.states[1]);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            host.Update();
            // This Chore belongs to a, which the zero-second transition leaves on the next update;
            // completing it afterwards names a state no machine runs.
            var chore = host.world.entityManager.GetComponent<Chore>(entity);
            host.Update();
            Assert.Throws<ArgumentException>(() => host.Controller(entity).SetCompleted(chore));
        }
    }
}
