/*
 * Checks how machine parameters and parameter conditions steer FSM transitions. Tests declare slot
 * value types and have states set slots on entry, by value, increment, random roll or current
 * frame. They build conditions with the Int, Float and Bool helpers inside Host.When. Other tests
 * cover database parameters looked up by registered name and key type, variant conditions read
 * from AIVariantSharedComp, and slots four to seven kept in AIAdditionalMachineParametersComp.
 * Each test then counts frames and checks the state reached.
 */
using GGECS.Parameters;
using Xunit;

namespace BRANETEC.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// Each helper sets the compared value and returns the condition, so it can nest inside
        /// Host.When.
        /// </summary>
        static FSMDescCondition Int(FSMDescCondition condition, int value) { condition.SetInt(value); return condition; }
        static FSMDescCondition Float(FSMDescCondition condition, float value) { condition.SetFloat(value); return condition; }
        static FSMDescCondition Bool(FSMDescCondition condition, bool value) { condition.SetBool(value); return condition; }

        [Fact]
        public void MachineParametersSetOnEntryDecideTheTransition()
        {
            var host = new Host();
            var fsm  = new FSMDesc(100);
            fsm.SetParameterValueType(0, ECSParameterValueType.Int);
            fsm.SetParameterValueType(1, ECSParameterValueType.Float);
            fsm.SetParameterValueType(2, ECSParameterValueType.Bool);
            var a = new StateDesc(101);
            a.AddIncrementIntegerParameterSet(0, 2);
            a.AddFloatParameterSet(1, 1.5f);
            a.AddBoolParameterSet(2, true);
            var b = new StateDesc(102);
            var c = Host.State(103, new Run());
            fsm.AddState(a);
            fsm.AddState(b);
            fsm.AddState(c);
            // All three must pass: slot 0 at least 4, slot 1 above 1.25, and slot 2 true. Because
            // it is listed first, it is tried before A to B.
            fsm.AddTransition(Host.When(Int(Host.Param(0, ECSCompareType.GreaterEqual), 4), Float(Host.Param(1, ECSCompareType.Greater), 1.25f),
                                        Bool(Host.Param(2, ECSCompareType.Equal), true)), a, c);
            // Frame one enters A with slot 0 at 2, and the int check fails. Frame two goes to B,
            // and frame three goes back to A, adding 2 again for 4. Frame four passes to C and
            // adds Run.
            fsm.AddTransition(Host.After(0), a, b);
            fsm.AddTransition(Host.After(0), b, a);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            // A is entered with slot 0 at 2, then again through B with 4, which passes.
            host.Update(3);
            Assert.Equal(4, host.Controller(entity).machines[0].parameters[0].AsInt());
            Assert.False(host.Has<Run>(entity));
            host.Update();
            Assert.True(host.Has<Run>(entity));
        }

        [Theory]
        [InlineData(ECSCompareType.Equal, 5, true)]
        [InlineData(ECSCompareType.NotEqual, 5, false)]
        [InlineData(ECSCompareType.Greater, 4, true)]
        [InlineData(ECSCompareType.Greater, 7, false)]
        [InlineData(ECSCompareType.GreaterEqual, 5, true)]
        [InlineData(ECSCompareType.Less, 5, false)]
        [InlineData(ECSCompareType.LessEqual, 4, false)]
        public void EachCompareTypeComparesTheParameterWithTheConditionsIntValue(ECSCompareType compareType, int value, bool passes)
        {
            var host = new Host();
            var fsm  = new FSMDesc(110);
            fsm.SetParameterValueType(0, ECSParameterValueType.Int);
            var a = new StateDesc(111);
            // Slot 0 holds 5 on the left of each comparison: 5 > 4 passes, 5 > 7 fails, 5 <= 4
            // fails, and 5 == 5 passes.
            a.AddIntegerParameterSet(0, 5);
            fsm.AddState(a);
            fsm.AddState(Host.State(112, new Run()));
            fsm.AddTransition(Host.When(Int(Host.Param(0, compareType), value)), a, fsm.states[1]);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            // Frame one enters A and sets the slot; frame two checks the transition.
            host.Update(2);
            Assert.Equal(passes, host.Has<Run>(entity));
        }

        [Fact]
        public void RandomSetsAreSeededByFrameAndEntity()
        {
            // Builds a fresh host on each call, so two calls replay the same frames and entities
            // and must roll the same values.
            int[] Roll()
            {
                var host = new Host();
                var fsm  = new FSMDesc(120);
                fsm.SetParameterValueType(0, ECSParameterValueType.Int);
                fsm.SetParameterValueType(1, ECSParameterValueType.Float);
                var a = new StateDesc(121);
                a.AddRandomIntegerParameterSet(0, 0);
                a.AddRandomFloatParameterSet(1);
                fsm.AddState(a);
                var id = host.ai.AddFSM(fsm);
                var first  = host.Spawn(id);
                var second = host.Spawn(id);
                host.Update();
                var p1 = host.Controller(first).machines[0].parameters;
                var p2 = host.Controller(second).machines[0].parameters;
                Assert.InRange(p1[1].AsFloat(), 0f, 1f);
                return new[] { p1[0].AsInt(), p1[1].paramValue, p2[0].AsInt(), p2[1].paramValue };
            }

            var rolls = Roll();
            Assert.Equal(rolls, Roll());
            // Same frame, different entities: the rolls must differ in both slots.
            Assert.NotEqual(rolls[0], rolls[2]);
            Assert.NotEqual(rolls[1], rolls[3]);
        }

        [Fact]
        public void FrameParametersMeasureTheTimeSinceTheirFrameAndDefaultFarInThePast()
        {
            var host = new Host(0.25f);
            var fsm  = new FSMDesc(130);
            // Slots 0 and 1 hold frames; conditions on them compare the seconds elapsed since that
            // frame.
            fsm.SetFrameParameter(0);
            fsm.SetFrameParameter(1);
            var a = new StateDesc(131);
            a.AddFrameParameterSet(0);
            var b = new StateDesc(132);
            fsm.AddState(a);
            fsm.AddState(b);
            fsm.AddState(Host.State(133, new Run()));
            fsm.AddTransition(Host.When(Float(Host.Param(0, ECSCompareType.GreaterEqual), 0.5f)), a, b);
            // Slot 1 is never set: its default lies so far back that this passes at once.
            fsm.AddTransition(Host.When(Float(Host.Param(1, ECSCompareType.Greater), 1000f)), b, fsm.states[2]);
            var entity = host.Spawn(host.ai.AddFSM(fsm));

            // A is entered on frame one, so frame two sees 0.25 s and stays. Frame three sees 0.5,
            // passes and enters B. Frame four passes on slot 1's default and adds Run.
            host.Update(2);
            Assert.Equal(a.id, host.Controller(entity).machines[0].stateId);
            host.Update();
            Assert.Equal(b.id, host.Controller(entity).machines[0].stateId);
            host.Update();
            Assert.True(host.Has<Run>(entity));
        }

        [Theory]
        [InlineData(ECSParameterKeyType.Global)]
        [InlineData(ECSParameterKeyType.GlobalCompound)]
        [InlineData(ECSParameterKeyType.EntityCompound)]
        public void DatabaseParametersAreReadByTheirKeyTypeAndFailUntilSet(ECSParameterKeyType keyType)
        {
            // Each theory row gets its own registered name by appending the key type.
            string name = "test.db." + keyType;
            var id   = ECSParameterIdDatabase.Register(name, ECSParameterValueType.Int, keyType);
            var host = new Host();
            var fsm  = new FSMDesc(140);
            var a    = new StateDesc(141);
            fsm.AddState(a);
            fsm.AddState(Host.State(142, new Run()));
            var condition = Int(Host.Param(0, ECSCompareType.Equal, name), 7);
            // Compound lookups use secondary id 4; every row below also stores 7 under secondary
            // id 5, which is a different key.
            condition.compoundSecondaryId = 4;
            fsm.AddTransition(Host.When(condition), a, fsm.states[1]);
            var fsmId  = host.ai.AddFSM(fsm);
            var entity = host.Spawn(fsmId);
            var other  = host.Spawn(fsmId);

            // No value is stored yet under any key, so the Equal 7 check fails on both frames.
            host.Update(2);
            Assert.False(host.Has<Run>(entity));

            var parameters = host.world.GetSystem<ParameterSystem>();
            var seven = new ECSParameter();
            seven.SetInt(7);
            // Only the store matching keyType gets 7; the others get a default ECSParameter.
            parameters.SetGlobalParameter(id, keyType == ECSParameterKeyType.Global ? seven : default);
            parameters.SetGlobalCompoundParameter(id, 4, keyType == ECSParameterKeyType.GlobalCompound ? seven : default);
            parameters.SetGlobalCompoundParameter(id, 5, seven);
            parameters.SetEntityParameter(entity, id, keyType == ECSParameterKeyType.EntityCompound ? seven : default);
            host.Update();
            Assert.True(host.Has<Run>(entity));
            // The entity value is set only on entity, so under EntityCompound the other entity
            // stays in A, while global values reach both.
            Assert.Equal(keyType != ECSParameterKeyType.EntityCompound, host.Has<Run>(other));
        }

        [Fact]
        public void AnUnregisteredParameterNameMakesAddFSMThrow()
        {
            var host = new Host();
            var fsm  = new FSMDesc(150);
            var a    = new StateDesc(151);
            fsm.AddState(a);
            fsm.AddTransition(Host.When(Host.Param(0, ECSCompareType.Equal, "test.db.missing")), a, a);

            // The name is resolved when the FSM is added, so the failure comes from AddFSM rather
            // than from a later Update.
            Assert.Throws<GGECS.InvalidHandleException>(() => host.ai.AddFSM(fsm));
        }

        [Fact]
        public void AVariantConditionPassesOnlyForTheEntitysVariant()
        {
            var host = new Host();
            var fsm  = new FSMDesc(160);
            var a    = new StateDesc(161);
            fsm.AddState(a);
            fsm.AddState(Host.State(162, new Run()));
            var condition = new FSMDescCondition { conditionType = FSMConditionType.Variant };
            // The condition's int is the variant id it accepts; match has variant 2 and another
            // has 3.
            condition.SetInt(2);
            fsm.AddTransition(Host.When(condition), a, fsm.states[1]);
            var id      = host.ai.AddFSM(fsm);
            var match   = host.Spawn(id);
            var another = host.Spawn(id);
            host.world.entityManager.SetComponent(match, new AIVariantSharedComp { variantId = 2 });
            host.world.entityManager.SetComponent(another, new AIVariantSharedComp { variantId = 3 });

            host.Update(2);
            Assert.True(host.Has<Run>(match));
            Assert.False(host.Has<Run>(another));
        }

        [Fact]
        public void ParametersFourToSevenPersistThroughTheAdditionalParametersComponent()
        {
            var host = new Host();
            var fsm  = new FSMDesc(170);
            fsm.SetParameterValueType(5, ECSParameterValueType.Int);
            var a = new StateDesc(171);
            a.AddIncrementIntegerParameterSet(5, 3);
            var b = new StateDesc(172);
            fsm.AddState(a);
            fsm.AddState(b);
            fsm.AddTransition(Host.After(0), a, b);
            fsm.AddTransition(Host.After(0), b, a);
            var entity = host.Spawn(host.ai.AddFSM(fsm));
            // Added after spawning and before the first update, to hold the slots beyond the first
            // four.
            host.world.entityManager.SetComponent(entity, new AIAdditionalMachineParametersComp());

            // Five frames enter A on frames one, three and five, adding 3 each time for 9. Slot 5
            // sits at index 1 of the additional block, after slot 4.
            host.Update(5);
            var additional = host.world.entityManager.GetComponent<AIAdditionalMachineParametersComp>(entity);
            Assert.Equal(9, additional.parameters[0][1].AsInt());
        }
    }
}
