/*
 * Checks child machines that a state opens: the child starts with the state, takes parameters set
 * by the parent state, joins the state's completion with its completable components, and closes,
 * nested children included, when the parent leaves. Tests add each child to the manager before its
 * parent and read the entity's machine list, where index 0 is the parent and later entries are
 * open children. The done parameter is a per-entity int set through ParameterSystem to let a child
 * finish.
 */
using GGECS.Parameters;
using Xunit;

namespace BRANETEC.Tests
{
    public class ChildMachineTests
    {
        static readonly ECSParameterId Done;

        /// <summary>
        /// The static constructor registers the name once, before any test of this class runs, so
        /// every test shares the same id.
        /// </summary>
        static ChildMachineTests()
        {
            Done = ECSParameterIdDatabase.Register("test.child.done", ECSParameterValueType.Int, ECSParameterKeyType.EntityCompound);
        }

        /// <summary>
        /// A child whose one state holds Run and that exits once its entity's done parameter is 1.
        /// </summary>
        static MachineDesc Child(bool fsm, int id)
        {
            // The child's running state takes id + 1, so callers space their machine ids apart.
            var run  = Host.State(id + 1, new Run());
            var exit = StateDesc.GetExitState();
            // The FSM child leaves Run for the exit state as soon as the entity's done parameter
            // equals 1.
            if (fsm)
            {
                var child = new FSMDesc(id);
                child.AddState(run);
                child.AddState(exit);
                var done = Host.Param(0, ECSCompareType.Equal, "test.child.done");
                done.SetInt(1);
                child.AddTransition(Host.When(done), run, exit);
                return child;
            }

            var utility = new UtilityDesc(id);
            var decider = new UtilityDescDecider();
            utility.AddDecider(decider);
            utility.AddState(run);
            utility.AddState(exit);
            // The utility child holds Run through an evaluator of weight 0.5 until done is 1, when
            // the exit evaluator outscores it.
            var stay = Host.Evaluator();
            stay.weight = 0.5f;
            utility.AddEvaluator(stay, decider, run);
            utility.AddEvaluator(Host.Evaluator(Host.IntEquals("test.child.done", 1)), decider, exit);
            return utility;
        }

        static FSMDescCondition Complete() => new FSMDescCondition { conditionType = FSMConditionType.Complete };

        static void Register(Host host, MachineDesc desc)
        {
            if (desc is FSMDesc fsm)
                host.ai.AddFSM(fsm);
            else
                host.ai.AddUtility((UtilityDesc)desc);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AChildStartsWithItsStateCompletesItAndClosesWhenTheParentLeaves(bool fsmChild)
        {
            var host  = new Host(0.25f);
            var child = Child(fsmChild, 300);
            Register(host, child);
            var parent = new FSMDesc(310);
            var a = Host.State(311, new Idle());
            a.AddChildMachine(child);
            var b = Host.State(312, new Walk());
            parent.AddState(a);
            parent.AddState(b);
            // a leaves for b either when it completes, which waits on its child exiting, or after
            // one second, which covers the entity whose child never finishes.
            parent.AddTransition(Host.When(Complete()), a, b);
            parent.AddTransition(Host.After(1f), a, b);
            var id       = host.ai.AddFSM(parent);
            // Two entities of one machine: only finishes gets done set to 1; leaves relies on the
            // timer.
            var finishes = host.Spawn(id);
            var leaves   = host.Spawn(id);

            host.Update();
            Assert.True(host.Has<Idle>(finishes) && host.Has<Run>(finishes));
            host.Update();
            var one = new ECSParameter();
            one.SetInt(1);
            host.world.GetSystem<ParameterSystem>().SetEntityParameter(finishes, Done, one);
            // With done at 1 the child exits on this update, removing Run while the parent stays
            // in a; the completion transition fires on the next.
            host.Update();
            Assert.False(host.Has<Run>(finishes));
            Assert.True(host.Has<Idle>(finishes));
            host.Update();
            Assert.True(host.Has<Walk>(finishes));
            Assert.False(host.Has<Idle>(finishes));
            // Leaving a closes the finished child, so only the parent's machine is left.
            Assert.Equal(1, host.Controller(finishes).machines.Count);

            Assert.True(host.Has<Run>(leaves));
            // Entered on the first update, a has lasted four quarter-second updates, one second,
            // by this fifth one, so the timer moves leaves to b and closes its still-running
            // child.
            host.Update();
            Assert.True(host.Has<Walk>(leaves));
            Assert.False(host.Has<Run>(leaves));
            Assert.Equal(1, host.Controller(leaves).machines.Count);
        }

        [Fact]
        public void AStateSetsItsChildsParametersWhenTheChildStarts()
        {
            var host  = new Host();
            var child = new FSMDesc(320);
            // Slots 0 to 2 take int, float and bool values, and slot 3 holds a frame number.
            child.SetParameterValueType(0, ECSParameterValueType.Int);
            child.SetParameterValueType(1, ECSParameterValueType.Float);
            child.SetParameterValueType(2, ECSParameterValueType.Bool);
            child.SetFrameParameter(3);
            child.AddState(new StateDesc(321));
            var parent = new FSMDesc(330);
            var a = new StateDesc(331);
            a.AddChildMachine(child);
            // a sets every slot when it opens the child; the frame set stamps the frame the child
            // starts on, which reads 0 on the first update.
            a.AddChildMachineIntegerParameterSet(0, 4);
            a.AddChildMachineFloatParameterSet(1, 2.5f);
            a.AddChildMachineBoolParameterSet(2, true);
            a.AddChildMachineFrameParameterSet(3);
            var b = new StateDesc(332);
            b.AddChildMachine(child);
            // b opens the same child with random sets; the zero-second transition to b reopens the
            // child on the second update, so machines[1] then holds b's values.
            b.AddChildMachineRandomIntegerParameterSet(0, 0);
            b.AddChildMachineRandomFloatParameterSet(1);
            parent.AddState(a);
            parent.AddState(b);
            parent.AddTransition(Host.After(0), a, b);
            host.ai.AddFSM(child);
            var entity = host.Spawn(host.ai.AddFSM(parent));

            host.Update();
            var parameters = host.Controller(entity).machines[1].parameters;
            Assert.Equal(4, parameters[0].AsInt());
            Assert.Equal(2.5f, parameters[1].AsFloat());
            Assert.True(parameters[2].AsBool());
            Assert.Equal(0, parameters[3].AsInt());

            host.Update();
            parameters = host.Controller(entity).machines[1].parameters;
            Assert.NotEqual(0, parameters[0].AsInt());
            Assert.InRange(parameters[1].AsFloat(), 0f, 1f);
            Assert.NotEqual(0f, parameters[1].AsFloat());
        }

        [Fact]
        public void AStateWithACompletableChildAndComponentCompletesOnlyWhenBothAre()
        {
            var host  = new Host();
            // A completable Chore plus a child that finishes on done, so a completes only when
            // both are done.
            var child = Child(true, 340);
            host.ai.AddFSM((FSMDesc)child);
            var parent = new FSMDesc(350);
            var a = new StateDesc(351);
            a.AddCompletableStateComponent(new Chore());
            a.AddChildMachine(child);
            parent.AddState(a);
            parent.AddState(Host.State(352, new Walk()));
            parent.AddTransition(Host.When(Complete()), a, parent.states[1]);
            var childFirst = host.Spawn(host.ai.AddFSM(parent));
            // Same machine as childFirst, spawned by its id directly; the two entities finish the
            // two halves in opposite orders.
            var choreFirst = host.Spawn(new FSMId(350));

            host.Update();
            var one = new ECSParameter();
            one.SetInt(1);
            host.world.GetSystem<ParameterSystem>().SetEntityParameter(childFirst, Done, one);
            host.Complete<Chore>(choreFirst);
            // Three updates with only one half done on each entity are not enough for the Complete
            // transition.
            host.Update(3);
            Assert.False(host.Has<Walk>(childFirst));
            Assert.False(host.Has<Walk>(choreFirst));

            host.Complete<Chore>(childFirst);
            host.world.GetSystem<ParameterSystem>().SetEntityParameter(choreFirst, Done, one);
            host.Update(3);
            Assert.True(host.Has<Walk>(childFirst));
            Assert.True(host.Has<Walk>(choreFirst));
        }

        [Fact]
        public void LeavingAStateClosesEveryNestedChildAndRemovesTheirComponents()
        {
            // At 0.25 per update the half-second timer fires on the third update.
            var host       = new Host(0.25f);
            var grandchild = new FSMDesc(360);
            grandchild.AddState(Host.State(361, new Rest()));
            var child = new FSMDesc(370);
            var c = Host.State(371, new Run());
            c.AddChildMachine(grandchild);
            child.AddState(c);
            var parent = new FSMDesc(380);
            var a = Host.State(381, new Idle());
            a.AddChildMachine(child);
            parent.AddState(a);
            parent.AddState(Host.State(382, new Walk()));
            parent.AddTransition(Host.After(0.5f), a, parent.states[1]);
            host.ai.AddFSM(grandchild);
            host.ai.AddFSM(child);
            var entity = host.Spawn(host.ai.AddFSM(parent));

            host.Update(2);
            Assert.True(host.Has<Idle>(entity) && host.Has<Run>(entity) && host.Has<Rest>(entity));
            // One machine per nesting level: parent, child and grandchild.
            Assert.Equal(3, host.Controller(entity).machines.Count);
            host.Update();
            Assert.True(host.Has<Walk>(entity));
            Assert.False(host.Has<Idle>(entity) || host.Has<Run>(entity) || host.Has<Rest>(entity));
            Assert.Equal(1, host.Controller(entity).machines.Count);
        }
    }
}
