/*
 * Chooses the next AI state by utility scoring. UtilityMachine starts at its starting decider, and
 * each decider scores its evaluators and takes the highest. When the winning evaluator's result is
 * Decider, the machine moves on to that evaluator's nested decider, until an evaluator yields a
 * state or nothing qualifies. An evaluator multiplies its considerations' scores, compensates for
 * how many there are, and scales by its weight. Each consideration turns state completion, state
 * duration, a random draw, the variant id or a parameter into a number. Seeds flow from the
 * caller's seed to each decider, evaluator and consideration, and disposing the machine releases
 * the nested deciders and arrays.
 */
using GGECS;
using GGECS.Parameters;
using GGUtil.Containers;
using System;
using System.ComponentModel;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Serialization;
using GGUtil.Misc;
using GGECS.Unity;
using Sirenix.OdinInspector;

namespace BRANETEC
{
    internal struct UtilityMachine : IDisposable
    {
        public UtilityDecider startingDecider;

        /// <summary>
        /// Follows deciders from startingDecider for as long as each returns Decider. The caller's
        /// threshold applies only to the first decider; later deciders use 0.
        /// </summary>
        public unsafe AIStateId GetState
            (
            ECSEntity entity,
            ParameterDatabase parameterDatabase,
            MachineParameters machineParameters,
            AIVariantSharedComp variantComp,
            int aiFrame,
            float deltaTime,
            int seed,
            AIStateId curState,
            float curStateDuration,
            bool isCurStateCompleted,
            float initialThreshold,
            ref UtilityTransitionResult results
            )
        {
            UtilityDecider curDecider = startingDecider;
            EvaluatorResult evalResult;
            AIStateId chosenState;
            float startingThreshold = initialThreshold;

            // One random stream per call, and each decider takes the next uint from it as its
            // seed, so the same seed and inputs reproduce the same choices.
            global::Unity.Mathematics.Random random = GGUtil.Math.MathUtil.GetRandom(seed);
            do
            {
                UtilityDeciderResult deciderResult = default;
                evalResult = curDecider.Decide(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, random.NextUInt(), curState, curStateDuration, isCurStateCompleted, initialThreshold, out chosenState, out var nextDecider, ref deciderResult);
                curDecider = nextDecider;
                initialThreshold = 0.0f;
            } while (evalResult == EvaluatorResult.Decider);

            //Check next state in pattern was NoResult. The initial threshold will be considered the current state result.
            if(evalResult == EvaluatorResult.NoResult && startingThreshold > 0.0f)
            {
                return curState;
            }

            //Returning NoResult should catch all other possibilities, so account for that here.
            return chosenState;
        }

        public void Dispose()
        {
            // Disposal recurses: the decider disposes its evaluators, which in turn dispose their
            // nested deciders.
            startingDecider.Dispose();
        }
    }

    internal struct UtilityDecider : IDisposable
    {
        public UnsafeNativeArray<UtilityEvaluator> evaluators;
        public AIStateId defaultState;

        /// <summary>
        /// Returns the result of the evaluator with the highest score that is above 0 and at least
        /// threshold; on a tie the earlier evaluator wins. If none qualifies, the result is
        /// NoResult, stateResult is defaultState and decider is default.
        /// </summary>
        public unsafe EvaluatorResult Decide(ECSEntity entity, ParameterDatabase parameterDatabase, MachineParameters machineParameters, AIVariantSharedComp variantComp, int aiFrame, float deltaTime, uint seed, AIStateId curState, float curStateDuration, bool isCurStateCompleted, float threshold, out AIStateId stateResult, out UtilityDecider decider, ref UtilityDeciderResult deciderResult)
        {
            EvaluatorResult evalResult = EvaluatorResult.NoResult;
            stateResult = defaultState;
            decider = default;

            int evaluatorCount = evaluators.Length;

            float max = 0.0f;

            for (int i = 0; i < evaluatorCount; i++)
            {
                UtilityEvaluatorResult evalRes = default;
                // Each evaluator's seed is derived from the decider seed and the evaluator's
                // index.
                int evalSeed = GGUtil.Math.MathUtil.GetRandomSeed((int)seed, i);

                var evaluator = evaluators[i];
                float score = evaluator.Score(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, evalSeed, curState, curStateDuration, isCurStateCompleted, ref evalRes);
                // Example: scores 0.4, 0.7 and 0.7 with threshold 0.5 select the second evaluator,
                // because the third is not strictly greater.
                if (score > max && score >= threshold)
                {
                    evalResult = evaluator.result;
                    stateResult = evaluator.stateResult;
                    decider = evaluator.decider;

                    max = score;
                }
            }

            return evalResult;
        }

        public void Dispose()
        {
            // Skips disposal when the array was never created, as for a default-valued decider.
            if (evaluators.IsCreated)
            {
                int len = evaluators.Length;
                for (int i = 0; i < len; i++)
                {
                    evaluators[i].Dispose();
                }

                evaluators.Dispose();
            }
        }
    }

    internal struct UtilityEvaluator : IDisposable
    {
        //This is not the scriptable object utility evaluator, this is runtime.
        public UnsafeNativeArray<UtilityConsideration> considerations;
        public EvaluatorResult result;
        public AIStateId stateResult;
        public UtilityDecider decider;

        public float weight;

        /// <summary>
        /// With no considerations the score is just weight.
        /// </summary>
        public unsafe float Score
            (
            ECSEntity entity,
            ParameterDatabase parameterDatabase,
            MachineParameters machineParameters,
            AIVariantSharedComp variantComp,
            int aiFrame,
            float deltaTime,
            int seed,
            AIStateId curState,
            float curStateDuration,
            bool isCurStateCompleted,
            ref UtilityEvaluatorResult results
            )
        {
            // maxScore starts at 1, so it is never below 1 in the compensation step.
            float score = 1.0f;
            float maxScore = 1.0f;

            int considerationCount = considerations.Length;
            if (considerationCount > 0)
            {
                for (int i = 0; i < considerationCount; i++)
                {
                    int considerationSeed = GGUtil.Math.MathUtil.GetRandomSeed(seed, i);
                    var consideration = considerations[i];
                    float considerationScore = consideration.Score(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, considerationSeed, curState, curStateDuration, isCurStateCompleted);
                    maxScore = global::Unity.Mathematics.math.max(maxScore, considerationScore);
                    // The product drops with every consideration below 1; the compensation step
                    // below lifts it back toward maxScore.
                    score *= considerationScore;
                }

                //Compensation Factor
                float f = 1.0f - (1.0f / considerationCount);
                // Worked case: two considerations of 0.5 give score 0.25, maxScore 1 and f 0.5, so
                // modScore is 0.375 and the score becomes 0.25 + 0.375 * 0.25 = 0.34375 before
                // weight. A single consideration gives f = 0 and leaves the score unchanged.
                float modScore = (maxScore - score) * f;
                score = score + modScore * score;
            }

            score *= weight;
            return score;
        }

        public void Dispose()
        {
            // The nested decider is disposed first. It may be default, in which case its Dispose
            // skips the uncreated evaluators array.
            decider.Dispose();
            considerations.Dispose();
        }
    }

    /// <summary>
    /// Turns one input into a score. value1 and value2 mean different things per type; for the
    /// yes-or-no tests, value2 is the score when the test holds and value1 when it does not.
    /// </summary>
    internal struct UtilityConsideration
    {
        public UtilityConsiderationType type;//What to evaluate.

        public AIParameterId aiParamId;//Used for Parameter type .
        public int compoundSecondaryId;//Used for Parameter type.
        /// <summary>
        /// Chooses the database lookup for a non-machine parameter: Global, GlobalCompound together
        /// with compoundSecondaryId, or EntityCompound on the entity.
        /// </summary>
        public ECSParameterKeyType paramKeyType;

        public UtilityConsiderationEvaluationType evaluationType;//For given value types, is it range based or equals based.

        public int data;//Used for comparison of int and enum value types. State ID as well.
        public float missingScore;//Used for states and parameters that may not exist.
        public float value1;//Used for range value types.
        public float value2;//Used for range value types + Random type + duration type.

        public Curve curve;//Mandatory Duration, Parameter curve types. If nan or inf is encountered in evaluation, will implicitly revert to keyframe out values.

        public unsafe float Score(ECSEntity entity, ParameterDatabase parameterDatabase, MachineParameters machineParameters, AIVariantSharedComp variantComp, int aiFrame, float deltaTime, int seed, AIStateId curState, float stateDuration, bool stateCompleted)
        {
            switch (type)
            {
                case UtilityConsiderationType.Complete:
                {
                    // Only the state whose id equals data is tested; any other current state
                    // scores missingScore.
                    if(curState.id == data)
                    {
                        return stateCompleted ? value2 : value1;
                    }

                    return missingScore;
                }
                case UtilityConsiderationType.Random:
                {
                    var rand = GGUtil.Math.MathUtil.GetRandom(seed);
                    // Draws a float in [value1, value2) from a generator seeded for this
                    // consideration.
                    return rand.NextFloat(value1, value2);
                }
                case UtilityConsiderationType.Duration:
                {
                    if (curState.id == data)
                    {
                        // The duration is divided by value2 before the curve lookup, so 1.5
                        // seconds with value2 3 reads the curve at 0.5; Curve.Evaluate clamps its
                        // input to the key range.
                        return curve.Evaluate(stateDuration / value2);
                    }

                    return missingScore;
                }
                case UtilityConsiderationType.Variant:
                {
                    return variantComp.variantId == data ? value2 : value1;
                }
                case UtilityConsiderationType.Parameter:
                {
                    ECSParameterData parameterData = default;

                    if (aiParamId.isMachineParameter)
                    {
                        if (machineParameters.GetMachineParameterType(aiParamId).aiParameterType == AIParameterType.Frame)
                        {
                            parameterData = machineParameters.GetECSParameterData(aiParamId);
                            // Uses the same frame-based elapsed time as the FSM conditions,
                            // divided by value2 before the curve lookup.
                            float elapsedDuration = (aiFrame - parameterData.parameter.AsInt()) * deltaTime;
                            return curve.Evaluate(elapsedDuration / value2);
                        }
                        else
                        {
                            parameterData = machineParameters.GetECSParameterData(aiParamId);
                        }
                    }
                    else
                    {
                        // A database parameter that is not found scores missingScore.
                        switch (paramKeyType)
                        {
                            case ECSParameterKeyType.Global:
                            {
                                if (!parameterDatabase.TryGetGlobalParameterData(aiParamId.parameterId, ref parameterData))
                                {
                                    return missingScore;
                                }
                            }
                            break;
                            case ECSParameterKeyType.GlobalCompound:
                            {
                                if (!parameterDatabase.TryGetGlobalCompoundParameterData(aiParamId.parameterId, compoundSecondaryId, ref parameterData))
                                {
                                    return missingScore;
                                }
                            }
                            break;
                            case ECSParameterKeyType.EntityCompound:
                            {
                                if (!parameterDatabase.TryGetEntityParameterData(entity, aiParamId.parameterId, ref parameterData))
                                {
                                    return missingScore;
                                }
                            }
                            break;
                            default:
                            {
                                throw new NotImplementedException($"Parameter Key Type: ({paramKeyType}) not expected! Entity: {entity.index}/{entity.version} , Param ID: {aiParamId.parameterId.id} , Secondary String: {compoundSecondaryId}");
                            }
                        }
                    }

                    switch (parameterData.parameterValueType)
                    {
                        case ECSParameterValueType.Int:
                        {
                            if(evaluationType == UtilityConsiderationEvaluationType.Equality)
                            {
                                return parameterData.parameter.AsInt() == data ? value2 : value1;
                            }
                            else
                            {
                                // Range evaluation maps value1..value2 onto 0..1 before the curve,
                                // so value 15 with value1 10 and value2 20 reads the curve at 0.5.
                                return curve.Evaluate((parameterData.parameter.AsInt() - value1) / (value2 - value1));
                            }
                        }
                        case ECSParameterValueType.Float:
                        {
                            return curve.Evaluate((parameterData.parameter.AsFloat() - value1) / (value2 - value1));
                        }
                        case ECSParameterValueType.Trigger:
                        case ECSParameterValueType.Bool:
                        {
                            // Trigger and Bool both score value2 when set and value1 otherwise.
                            return parameterData.parameter.AsBool() ? value2 : value1;
                        }
                        case ECSParameterValueType.Random0To1:
                        {
                            // A Random0To1 parameter's stored value is not read; it scores value2.
                            return value2;
                        }
                        default:
                        {
                            throw new InvalidEnumArgumentException("Parameter type is invalid!");
                        }
                    }
                }
                default:
                {
                    throw new InvalidEnumArgumentException("Consideration type is invalid!");
                }
            }
        }
    }
}
