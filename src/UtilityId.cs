/*
 * Identifier and result types for the utility AI. UtilityId wraps an integer in which 0 means
 * invalid, and GetIndex maps the one-based id to a zero-based index. The result structs nest as
 * transition result, then one result per decider, then one per evaluator, and each owns native
 * lists created with the given allocator. Each Dispose releases the inner results before its own
 * list, so disposing the outermost result frees the whole tree.
 */
using GGECS.Parameters;
using GGECS.Unity;
using GGUtil.Containers;
using GGUtil.Misc;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UUtil = GGECS.Parameters.ECSParameterUtil;

namespace BRANETEC
{
    public struct UtilityId : IEquatable<UtilityId>
    {
        internal readonly int id;

        internal const int INVALID_ID = 0;

        public static UtilityId invalid => new(INVALID_ID);

        public bool isValid => id != INVALID_ID;

        public UtilityId(int id)
        {
            this.id = id;
        }

        public bool Equals(UtilityId other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            if (obj is UtilityId key)
            {
                return Equals(key);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public int GetIndex()
        {
            // Maps the one-based id to a zero-based index, so id 1 gives 0 and the invalid id
            // gives -1.
            return id - 1;
        }

        public override string ToString()
        {
            return $"Id: {id}";
        }
    }

    internal struct UtilityTransitionResult : IDisposable
    {
        public UnsafeNativeList<UtilityDeciderResult> deciderResults;

        /// <summary>
        /// False for a default-constructed value whose list was never allocated.
        /// </summary>
        public bool isCreated => deciderResults.IsCreated;

        public UtilityTransitionResult(global::Unity.Collections.Allocator allocator)
        {
            deciderResults = new(allocator);
        }

        public void Dispose()
        {
            // Each decider result owns its own lists, so those are disposed before the list that
            // holds them.
            int len = deciderResults.Length;
            for(int i = 0; i < len; i++)
            {
                deciderResults[i].Dispose();
            }

            deciderResults.Dispose();
        }
    }

    internal struct UtilityDeciderResult : IDisposable
    {
        /// <summary>
        /// Starts at -1, which lies outside the range of evaluator indices.
        /// </summary>
        public int winningEvaluatorIndex;
        public UnsafeNativeList<UtilityEvaluatorResult> evaluatorResults;
        public float threshold;

        public UtilityDeciderResult(global::Unity.Collections.Allocator allocator)
        {
            evaluatorResults = new(allocator);
            winningEvaluatorIndex = -1;
            threshold = default;
        }

        public void Dispose()
        {
            int len = evaluatorResults.Length;
            for(int i = 0; i < len; i++)
            {
                evaluatorResults[i].Dispose();
            }

            evaluatorResults.Dispose();
        }
    }

    internal struct UtilityEvaluatorResult : IDisposable
    {
        public float finalScore;
        public UnsafeNativeList<float> considerationScores;

        public UtilityEvaluatorResult(global::Unity.Collections.Allocator allocator)
        {
            considerationScores = new(allocator);
            finalScore = -1.0f;
        }

        public void Dispose()
        {
            considerationScores.Dispose();
        }
    }
}
