/*
 * Holds shared static state: a threshold starting at 0 and two dictionaries that map decider and
 * evaluator objects to their results.
 */
namespace BRANETEC.Unity
{
    using System.Collections.Generic;

    using GGECS;

    using GGUtil.Containers;
    using GGUtil.Misc;

    using global::Unity.Collections;
    using global::Unity.Collections.LowLevel.Unsafe;
    using UnityEngine;

    internal static class AIResults
    {
        public static float threshold = 0f;
        public static Dictionary<UtilityDeciderObject, SafeUtilityDeciderResult> deciderResults = new Dictionary<UtilityDeciderObject, SafeUtilityDeciderResult> {};
        public static Dictionary<UtilityEvaluatorObject, SafeUtilityEvaluatorResult> evaluatorResults = new Dictionary<UtilityEvaluatorObject, SafeUtilityEvaluatorResult> {};
    }
}
