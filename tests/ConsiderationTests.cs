/*
 * Scores single considerations directly, without a host. Each description is turned into its
 * runtime consideration and scored against a given machine's parameters, variant, current state,
 * time in state, completion flag, seed and frame. Machine parameters are built by hand with one
 * typed value in slot 0, and each test picks inputs so that the expected score follows from them.
 */
using GGECS.Parameters;
using UnityEngine;
using Xunit;

namespace BRANETEC.Tests
{
    /// <summary>
    /// Each consideration kind's branches, scored as the transition job scores them.
    /// </summary>
    public class ConsiderationTests
    {
        /// <summary>
        /// Refers to the machine's own slot 0, the only slot Machine fills.
        /// </summary>
        static readonly ParameterDesc Slot0 = new ParameterDesc { isDatabaseParameter = false, machineIndex = 0 };

        static float Score(UtilityDescConsideration consideration, MachineParameters machine = default, int variant = 0, int state = 0,
                           float duration = 0, bool completed = false, int seed = 1, int frame = 0)
        {
            // The two leading defaults and 0.25 seconds per frame stay fixed for every call; only
            // the named arguments vary.
            return consideration.CreateConsideration().Score(default, default, machine, new AIVariantSharedComp { variantId = variant },
                                                             frame, 0.25f, seed, new AIStateId(state), duration, completed);
        }

        static MachineParameters Machine(ECSParameterValueType type, int value, bool frame = false)
        {
            var machine = new MachineParameters();
            // Sets both the slot's type and its raw value; a frame slot holds the frame number it
            // was set on.
            machine.types.types[0] = new MachineParameterType { aiParameterType = frame ? AIParameterType.Frame : AIParameterType.Parameter, parameterValueType = type };
            machine.parameters.parameters[0] = new ECSParameter { paramValue = value };
            return machine;
        }

        [Fact]
        public void IntEqualityScoresAMatchAMismatchAndAMissingDatabaseValue()
        {
            ECSParameterIdDatabase.Register("test.consideration.int", ECSParameterValueType.Int, ECSParameterKeyType.Global);
            var equality = new UtilityDescIntEqualityConsideration { parameterDesc = Slot0, value = 5, equalsScore = 0.7f, doesNotEqualsScore = 0.3f, missingScore = 0.1f };

            Assert.Equal(0.7f, Score(equality, Machine(ECSParameterValueType.Int, 5)));
            Assert.Equal(0.3f, Score(equality, Machine(ECSParameterValueType.Int, 4)));
            // The registered database parameter has no value here, so the missing score applies.
            equality.parameterDesc = new ParameterDesc { parameterName = "test.consideration.int" };
            Assert.Equal(0.1f, Score(equality));
        }

        [Fact]
        public void CurveConsiderationsReadTheirValueBetweenMinimumAndMaximum()
        {
            var line = AnimationCurve.Linear(0, 0, 1, 1);
            var intCurve = new UtilityDescIntCurveConsideration { parameterDesc = Slot0, evaluationType = UtilityConsiderationEvaluationType.Curve, minValue = 0, maxValue = 10, curve = line };
            var floatCurve = new UtilityDescFloatConsideration { parameterDesc = Slot0, minValue = 0, maxValue = 2, curve = line };
            var frame = new UtilityDescFrameConsideration { parameterDesc = Slot0, maxDuration = 2, curve = line };

            // 5 in 0 to 10 is halfway, giving 0.5; the float 0.5, passed as its bit pattern, is a
            // quarter of 0 to 2, giving 0.25.
            Assert.Equal(0.5f, Score(intCurve, Machine(ECSParameterValueType.Int, 5)), 4);
            Assert.Equal(0.25f, Score(floatCurve, Machine(ECSParameterValueType.Float, System.BitConverter.SingleToInt32Bits(0.5f))), 4);
            // Set on frame 2 and read on frame 6: one second of the two.
            Assert.Equal(0.5f, Score(frame, Machine(ECSParameterValueType.Int, 2, true), frame: 6), 4);
        }

        [Theory]
        [InlineData(ECSParameterValueType.Bool)]
        [InlineData(ECSParameterValueType.Trigger)]
        public void BoolsAndTriggersScoreTheirSecondValueWhenSet(ECSParameterValueType type)
        {
            UtilityDescConsideration consideration = type == ECSParameterValueType.Bool
                ? new UtilityDescBoolConsideration { parameterDesc = Slot0, falseScore = 0.2f, trueScore = 0.8f }
                : new UtilityDescTriggerConsideration { parameterDesc = Slot0, notTriggeredScore = 0.2f, triggeredScore = 0.8f };

            Assert.Equal(0.8f, Score(consideration, Machine(type, 1)));
            Assert.Equal(0.2f, Score(consideration, Machine(type, 0)));
        }

        [Fact]
        public void StateConsiderationsScoreTheWatchedStateOnlyWhileItIsCurrent()
        {
            var watched  = new StateDesc(7);
            var complete = new UtilityDescCompleteConsideration { state = watched, notCurrentStateScore = 0.1f, stateNotCompleteScore = 0.2f, stateCompleteScore = 0.9f };
            var duration = new UtilityDescDurationConsideration { state = watched, notCurrentStateScore = 0.1f, maxDuration = 4, curve = AnimationCurve.Linear(0, 0, 1, 1) };

            // State 8 is not the watched state 7, so both considerations give their not-current
            // score whatever the completion or duration.
            Assert.Equal(0.1f, Score(complete, state: 8));
            Assert.Equal(0.2f, Score(complete, state: 7));
            Assert.Equal(0.9f, Score(complete, state: 7, completed: true));
            Assert.Equal(0.1f, Score(duration, state: 8, duration: 1));
            // One second of a four-second maximum on the linear curve gives 0.25.
            Assert.Equal(0.25f, Score(duration, state: 7, duration: 1), 4);
        }

        [Fact]
        public void RandomRollsRepeatForTheSameSeedWithinTheirRange()
        {
            var random = new UtilityDescRandomConsideration { minValue = 0.2f, maxValue = 0.6f };

            // The roll depends only on the seed, so equal seeds repeat and seeds 5 and 6 differ.
            Assert.Equal(Score(random, seed: 5), Score(random, seed: 5));
            Assert.NotEqual(Score(random, seed: 5), Score(random, seed: 6));
            Assert.InRange(Score(random, seed: 5), 0.2f, 0.6f);
        }

        [Fact]
        public void VariantsScoreTheirEqualsScoreOnlyOnAMatch()
        {
            var variant = new UtilityDescVariantConsideration { value = 3, doesNotEqualsScore = 0.1f, equalsScore = 0.9f };

            Assert.Equal(0.9f, Score(variant, variant: 3));
            Assert.Equal(0.1f, Score(variant, variant: 2));
        }
    }
}
