/*
 * Checks that Curve evaluates like a Unity AnimationCurve: linear interpolation, end values held
 * outside the keys, a single key as a constant, and tangents plus weights shaping a segment. Each
 * test builds curves from Keyframes and compares Evaluate to four decimal places.
 */
using UnityEngine;
using Xunit;

namespace BRANETEC.Tests
{
    public class CurveTests
    {
        [Fact]
        public void ALinearCurveEvaluatesAsAnAnimationCurve()
        {
            Assert.Equal(0.25f, new Curve(AnimationCurve.Linear(0, 0, 1, 1)).Evaluate(0.25f), 4);
        }

        [Fact]
        public void TimesOutsideTheKeysTakeTheEndValuesAndOneKeyGivesItsValueEverywhere()
        {
            // Runs from 0.2 at time 0 to 0.6 at time 1, so time -1 must clamp to 0.2 and time 3 to
            // 0.6.
            var line = new Curve(AnimationCurve.Linear(0, 0.2f, 1, 0.6f));
            var one  = new Curve();
            one.AddKeyFrame(new Keyframe(0.5f, 0.7f));

            Assert.Equal(0.2f, line.Evaluate(-1), 4);
            Assert.Equal(0.6f, line.Evaluate(3), 4);
            Assert.Equal(0.7f, one.Evaluate(0));
            Assert.Equal(0.7f, one.Evaluate(3));
        }

        [Fact]
        public void TangentsAndWeightsBendASegment()
        {
            var flat = new Curve();
            // Zero in and out tangents on both keys; at t = 0.25 the smoothstep gives 3(0.0625) -
            // 2(0.015625) = 0.1875 - 0.03125 = 0.15625.
            flat.AddKeyFrame(new Keyframe(0, 0, 0, 0));
            flat.AddKeyFrame(new Keyframe(1, 1, 0, 0));
            var weighted = new Curve();
            weighted.AddKeyFrame(new Keyframe(0, 0, 0, 0) { weightedMode = WeightedMode.Both, outWeight = 0.5f });
            weighted.AddKeyFrame(new Keyframe(1, 1, 0, 0) { weightedMode = WeightedMode.Both, inWeight = 0.5f });

            // Flat tangents give the smoothstep 3t^2 - 2t^3; longer handles flatten the start more.
            Assert.Equal(0.15625f, flat.Evaluate(0.25f), 4);
            Assert.Equal(0.10589f, weighted.Evaluate(0.25f), 4);
        }
    }
}
