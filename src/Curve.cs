/*
 * Reproduces AnimationCurve evaluation in a value type that keeps its keyframes in a
 * ValueTypeList8. Evaluate clamps the time to the first and last key times, finds the pair of keys
 * around it, and treats the segment between them as a cubic Bézier built from the key values,
 * tangents and weights. The Bézier is parametric, so the code first finds the parameter t whose x
 * equals the requested time. It does this with Newton steps followed by bisection, and both share
 * the bracket [tBottom, tTop] and the error diff. It then evaluates the y polynomial at that t.
 */
using Unity.Mathematics;
using UnityEngine;
using GGUtil.Misc;

namespace BRANETEC
{
    public struct Curve
    {
        private ValueTypeList8<Keyframe> keys;
        /// <summary>
        /// minTime and maxTime mirror the first and last key times and bound the input to Evaluate.
        /// </summary>
        private float minTime;
        private float maxTime;

        /// <summary>
        /// Converts four Bézier control points to power-basis coefficients. math.mul with this
        /// row-major matrix gives c0 = P0, c1 = 3(P1 - P0), c2 = 3P0 - 6P1 + 3P2 and c3 = -P0 + 3P1
        /// - 3P2 + P3, which CubicBezier then dots with (1, t, t², t³).
        /// </summary>
        private static readonly float4x4 CURVE_MATRIX = new float4x4(1, 0, 0, 0, -3, 3, 0, 0, 3, -6, 3, 0, -1, 3, -3, 1);
        /// <summary>
        /// Does the same conversion for a quadratic Bézier; it is used for the derivative curve
        /// whose three control points GetTWithNewtonMethod builds.
        /// </summary>
        private static readonly float3x3 CURVE_MATRIX_PRIME = new float3x3(1, 0, 0, -2, 2, 0, 1, -2, 1);

        public Curve(AnimationCurve animationCurve)
        {
            keys = new ValueTypeList8<Keyframe>(animationCurve.keys);
            if(keys.Count > 0)
            {
                minTime = keys[0].time;
                maxTime = keys[keys.Count - 1].time;
            }
            else
            {
                minTime = default;
                maxTime = default;
            }
        }

        /// <summary>
        /// Keys must be added in ascending time order, because maxTime is taken from the newest
        /// frame and Evaluate searches the segments in list order.
        /// </summary>
        public void AddKeyFrame(Keyframe frame)
        {
            if (keys.Count == 0)
            {
                minTime = frame.time;
            }
            keys.Add(frame);
            maxTime = frame.time;
        }

        public float Evaluate(float time)
        {
            // Clamping keeps the time inside a segment, so times before the first key or after the
            // last give the end key values.
            time = math.clamp(time, minTime, maxTime);
            int length = keys.Count;
            for (int i = 0; i < length - 1; i++)
            {
                Keyframe keyframe = keys[i];
                Keyframe nextKeyframe = keys[i + 1];
                if (time >= keyframe.time && time <= nextKeyframe.time)
                {
                    return Evaluate(time, keyframe, nextKeyframe);
                }
            }

            // A single key has no segment, so its value applies at every time. With no keys, both
            // bounds are zero and control reaches the 0.0f branch.
            if(length == 1)
            {
                return keys[0].value;
            }
            else
            {
                //ONLY OCCURS IN WEIRD EDGE CASE BECAUSE FLOATING POINTS ARE HARD
                return 0.0f;
            }
        }

        private float Evaluate(float time, Keyframe keyframe, Keyframe nextKeyframe)
        {
            //https://forum.unity.com/threads/method-to-replicate-animationcurves-evaluation-in-a-job.773148/
            //Cause the code in the animation tab actually lies.

            //Very nearly the same mechanism.

            //IF WE COME ACROSS INF OR NAN, IMPLICIT VALUE RETURN
            if(!math.isfinite(keyframe.outTangent) || !math.isfinite(nextKeyframe.inTangent))
            {
                return keyframe.value;
            }

            // t starts as the linear fraction through the segment and is the Newton starting
            // guess; for example, time 0.5 between keys at 0 and 2 gives 0.25.
            float dx = nextKeyframe.time - keyframe.time;
            float t = (time - keyframe.time) / dx;

            // Without weights, the inner control points sit one third of the segment width from
            // each key. (int)weightedMode above 1 selects the modes that carry an out weight.
            float weightedOut = (int)keyframe.weightedMode > 1 ? keyframe.outWeight : 1.0f / 3.0f;
            // The in weight is used only when weightedMode is In or Both.
            float weightedIn = ((int)nextKeyframe.weightedMode & 1) != 0 ? nextKeyframe.inWeight : 1.0f / 3.0f;

            // The bounds of t start at 0 and 1; diff is the error.
            float tBottom = 0.0f;
            float tTop = 1.0f;
            float diff = float.MaxValue;
            // Worked case: keys at times 0 and 2 with both weights 1/3 give xCoords (0, 2/3, 4/3,
            // 2) and curveXCoords (0, 2, 0, 0). So x(t) = 2t, and t = 0.25 maps exactly to time
            // 0.5; the first Newton step finds diff 0 and bisection never runs.
            float4 xCoords = new float4(keyframe.time, keyframe.time + weightedOut * dx, nextKeyframe.time - weightedIn * dx, nextKeyframe.time);
            float4 curveXCoords = math.mul(CURVE_MATRIX, xCoords);
            GetTWithNewtonMethod(time, xCoords, curveXCoords, ref t, ref tBottom, ref tTop, ref diff);
            GetTWithBisectionMethod(time, curveXCoords, ref t, ref tBottom, ref tTop, ref diff);
            // The inner y control points step along the out and in tangents, scaled by weight and
            // segment width, so the curve leaves and enters the keys with those slopes.
            float4 yCoords = new float4(keyframe.value, keyframe.value + weightedOut * keyframe.outTangent * dx, nextKeyframe.value - weightedIn * nextKeyframe.inTangent * dx, nextKeyframe.value);
            float4 curveYCoords = math.mul(CURVE_MATRIX, yCoords);
            return CubicBezier(curveYCoords, t);
        }

        private float CubicBezier(in float4 curveMatrix, float t)
        {
            float t2 = t * t;
            return math.dot(new float4(1f, t, t2, t2 * t), curveMatrix);
        }

        private float CubicBezier(in float3 curveMatrix, float t)
        {
            return math.dot(new float3(1f, t, t * t), curveMatrix);
        }

        /// <summary>
        /// Repeated linear interpolation over the first degree + 1 entries of the local coords
        /// copy; with degree 1 it returns (1 - t) * coords[0] + t * coords[1].
        /// </summary>
        private float DeCasteljauBezier(int degree, float4 coords, float t)
        {
            float oneMinusT = 1f - t;
            for (int i = 1; i <= degree; i++)
            {
                for (int j = 0; j <= degree - i; j++)
                {
                    coords[j] = oneMinusT * coords[j] + t * coords[j + 1];
                }
            }
            return coords[0];
        }

        /// <summary>
        /// Halves the bracket left by the Newton phase until x is within 1e-7 of time or 20 steps
        /// have run. If Newton already reached that error, the loop does not run.
        /// </summary>
        private void GetTWithBisectionMethod(float time, in float4 curveXCoords, ref float t, ref float tBottom, ref float tTop, ref float diff)
        {
            int count = 0;
            while (diff > 1e-7f && count < 20)
            {
                count++;
                t = (tTop + tBottom) * 0.5f;
                float x = CubicBezier(curveXCoords, t);
                diff = math.abs(x - time);
                UpdateTLimits(x, time, t, ref tBottom, ref tTop);
            }
        }

        /// <summary>
        /// Builds the derivative control points 3(P[i+1] - P[i]) and the second-derivative control
        /// points 2(D[i+1] - D[i]), then takes at most 20 Newton steps, stopping early once the
        /// error is within tolerance.
        /// </summary>
        private void GetTWithNewtonMethod(float time, in float4 xCoords, in float4 curveXCoords, ref float t, ref float tBottom, ref float tTop, ref float diff)
        {
            int count = 0;
            float4 cubicPrimeXCoords = default;
            for (int i = 0; i < 3; i++)
            {
                cubicPrimeXCoords[i] = (xCoords[i + 1] - xCoords[i]) * 3;
            }

            float4 curvePrimePrimeXCoords = default;
            for (int i = 0; i < 2; i++)
            {
                curvePrimePrimeXCoords[i] = (cubicPrimeXCoords[i + 1] - cubicPrimeXCoords[i]) * 2;
            }
            float3 curvePrimeXCoords = math.mul(CURVE_MATRIX_PRIME, cubicPrimeXCoords.xyz);

            while (diff > 1e-7f && count < 20)
            {
                count++;
                float t2 = UseNewtonMethod(curveXCoords, time, t, curvePrimeXCoords, curvePrimePrimeXCoords, out float x);

                //Result from newton method fundamentally diverges from the end result we would expect.
                float d2 = math.abs(x - time);
                // A step that leaves [0, 1] or makes the error worse is discarded. t keeps its
                // last accepted value, and bisection takes over.
                if (t2 < 0 || t2 > 1f || d2 > diff)
                {
                    break;
                }

                diff = d2;
                // The bracket is updated from the x at the current t before t moves to the new
                // estimate.
                UpdateTLimits(x, time, t, ref tBottom, ref tTop);
                t = t2;
            }
        }

        /// <summary>
        /// Takes one Newton step on the squared error (x(t) - coord)² / 2. The numerator is its
        /// first derivative, (x - coord) x', and the denominator its second derivative, (x - coord)
        /// x'' + x'².
        /// </summary>
        private float UseNewtonMethod(float4 curveCoords, float coord, float t, float3 curvePrimeCoords, float4 primePrimeCoords, out float coordAtT)
        {
            coordAtT = CubicBezier(curveCoords, t);
            float yt = CubicBezier(curvePrimeCoords, t);
            float kt = DeCasteljauBezier(1, primePrimeCoords, t);

            float numerator = (coordAtT - coord) * yt;
            float denominator = (coordAtT - coord) * kt + math.dot(yt, yt);

            return t - (numerator / denominator);
        }

        //Based Off Newton Guided Method
        void UpdateTLimits(float x, float time, float t, ref float tBottom, ref float tTop)
        {
            // Assumes x grows with t. An x past the target means the answer lies below t, so t
            // becomes the new top; otherwise it becomes the new bottom. Clamping keeps the bracket
            // from widening.
            if(x > time)
            {
                tTop = math.clamp(t, tBottom, tTop);
            }
            else
            {
                tBottom = math.clamp(t, tBottom, tTop);
            }
        }
    }
}
