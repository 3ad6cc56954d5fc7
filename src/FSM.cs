/*
 * Decides whether a finite-state-machine transition fires. FSMTransition.Passes requires every
 * condition in its list to pass, so evaluation stops at the first failure and an empty list always
 * passes. Each FSMCondition tests one of four things: state completion, time spent in the state,
 * the entity's variant id, or a parameter. A parameter is read from the machine's own slots in
 * MachineParameters or from the ParameterDatabase by key type, and its stored value is compared
 * with the condition's value according to the parameter's value type.
 */
using GGECS;
using GGECS.Parameters;
using GGECS.Unity;
using GGUtil.Misc;
using System;
using System.ComponentModel;
using UnityEngine;
using UUtil = GGECS.Parameters.ECSParameterUtil;
using Sirenix.OdinInspector;

namespace BRANETEC
{
    internal struct FSMTransition
    {
        public ValueTypeList8<FSMCondition> conditions;
        public AIStateId toState;

        public unsafe bool Passes(ECSEntity entity, ParameterDatabase parameterDatabase, MachineParameters machineParameters, AIVariantSharedComp variantComp, int aiFrame, float deltaTime, float stateDuration, bool stateCompleted)
        {
            int conditionCount = conditions.Count;
            for(int i = 0; i < conditionCount; i++)
            {
                if (!conditions[i].Passes(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, stateDuration, stateCompleted))
                {
                    return false;
                }
            }

            return true;
        }
    }

    internal struct FSMCondition
    {
        //AITransitionCondition
        public FSMConditionType conditionType;

        //ECSParameterCondition
        public ECSCompareType compareType;
        /// <summary>
        /// Selects a machine slot or a database parameter; compoundSecondaryId and paramKeyType are
        /// used only in the database case.
        /// </summary>
        public AIParameterId aiParamId;
        public int compoundSecondaryId;

        public ECSParameterKeyType paramKeyType;

        //Used for both value checking for completion, duration biasing, and ECSParameter.
        public int value;//This will store an enum value in the Variant type.

        public bool Passes(ECSEntity entity, ParameterDatabase parameterDatabase, MachineParameters machineParameters, AIVariantSharedComp variantComp, int aiFrame, float deltaTime, float stateDuration, bool stateCompleted)
        {
            if(conditionType == FSMConditionType.Complete)
            {
                return stateCompleted;
            }
            else if (conditionType == FSMConditionType.Duration)
            {
                // For Duration, value holds the raw bits of a float threshold in seconds, so a
                // stored 2.0f passes once the state has lasted 2 seconds or longer.
                return stateDuration >= value.ReinterpretCast<int, float>();
            }
            else if (conditionType == FSMConditionType.Variant)
            {
                return variantComp.variantId == value;
            }
            else
            {
                ECSParameterData parameterData = default;
                if (aiParamId.isMachineParameter)
                {
                    if (machineParameters.GetMachineParameterType(aiParamId).aiParameterType == AIParameterType.Frame)
                    {
                        parameterData = machineParameters.GetECSParameterData(aiParamId);
                        // Frame parameters store the AI frame at which they were set, so elapsed
                        // time is (aiFrame - stored frame) * deltaTime; for example, frame 130
                        // against a stored 100 at deltaTime 0.02 gives 0.6. That time goes to the
                        // comparison as its raw float bits, together with value.
                        float elapsedDuration = (aiFrame - parameterData.parameter.AsInt()) * deltaTime;
                        return ECSParameterUtil.CompareCondition(compareType, ECSParameterValueType.Int, elapsedDuration.ReinterpretCast<float, int>(), value);
                    }
                    else
                    {
                        parameterData = machineParameters.GetECSParameterData(aiParamId);
                    }
                }
                else
                {
                    // A database parameter that is not found makes the condition fail instead of
                    // throwing. An unexpected key type throws NotImplementedException.
                    switch (paramKeyType)
                    {
                        case ECSParameterKeyType.Global:
                        {
                            if (!parameterDatabase.TryGetGlobalParameterData(aiParamId.parameterId, ref parameterData))
                            {
                                return false;
                            }
                        }
                        break;
                        case ECSParameterKeyType.GlobalCompound:
                        {
                            if (!parameterDatabase.TryGetGlobalCompoundParameterData(aiParamId.parameterId, compoundSecondaryId, ref parameterData))
                            {
                                return false;
                            }
                        }
                        break;
                        case ECSParameterKeyType.EntityCompound:
                        {
                            if (!parameterDatabase.TryGetEntityParameterData(entity, aiParamId.parameterId, ref parameterData))
                            {
                                return false;
                            }
                        }
                        break;
                        default:
                        {
                            throw new NotImplementedException($"Parameter Key Type: ({paramKeyType}) not expected!");
                        }
                    }
                }

                switch (parameterData.parameterValueType)
                {
                    case ECSParameterValueType.Bool:
                    {
                        // A value above zero expects true; zero or below expects false.
                        return parameterData.parameter.AsBool() == (value > 0);
                    }
                    case ECSParameterValueType.Int:
                    case ECSParameterValueType.Float:
                    {
                        // ECSParameterUtil.CompareCondition receives the parameter's value type
                        // along with the raw paramValue and value.
                        return ECSParameterUtil.CompareCondition(compareType, parameterData.parameterValueType, parameterData.parameter.paramValue, value);
                    }
                    case ECSParameterValueType.Random0To1:
                    {
                        // A Random0To1 parameter never blocks a transition.
                        return true;
                    }
                    default:
                    {
                        // Any other value type, such as Trigger, throws.
                        throw new InvalidEnumArgumentException();
                    }
                }
            }
        }
    }
}
