/*
 * Serializable data for one condition on an FSM transition. It holds a field for every possible
 * comparison value plus a parameter reference and ids. The private helpers decide which fields and
 * compare types apply, using conditionType and the parameter's kind as reported by AIUtil.
 * FSMObject.BuildDesc later copies these fields into an FSMDescCondition and chooses the int field
 * by the same conditionType and enum checks.
 */
using System;
using System.Collections.Generic;
using GGECS.Parameters;
using GGUtil;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BRANETEC.Unity
{
    [Serializable]
    internal class FSMObjectCondition
    {

        public FSMConditionType conditionType;

        /// <summary>
        /// The field initialiser gives a new condition a ParameterDesc for the AIUtil queries to
        /// inspect.
        /// </summary>
        public ParameterDesc parameterDesc = new ParameterDesc();

        /// <summary>
        /// Copied to compoundSecondaryId. It applies only when the parameter key is Query or
        /// QueryPerLocks, and ValidateSecondaryId then requires it to be at least 1.
        /// </summary>
        [DatabaseString("compoundSecondaryId")]
        public int secondaryId;
        
        /// <summary>
        /// Used in place of intValue when conditionType is Variant.
        /// </summary>
        [DatabaseString(nameof(variantId))]
        public int variantId;

        /// <summary>
        /// Restricted by GetValidTypes and unused for Bool or State parameters, where
        /// ShowCompareType is false.
        /// </summary>
        public ECSCompareType compareType;

        public float floatValue;
        public int intValue;
        public int intEnumValue;
        public bool boolValue;

        /// <summary>
        /// Float leaves out Equal: it offers LessEqual, GreaterEqual, NotEqual, Less and Greater.
        /// Other types get an empty list.
        /// </summary>
        private IEnumerable<ECSCompareType> GetValidTypes()
        {
            // Starts empty and is returned as is whenever ShowCompareType rules out a comparison.
            var types = new List<ECSCompareType>();
            if (!ShowCompareType())
            {
                return types;
            }

            var type = AIUtil.GetParameterValueType(parameterDesc);
            // Int parameters get all six comparisons, including Equal.
            if (type == ECSParameterValueType.Int)
            {
                types.Add(ECSCompareType.Equal);
                types.Add(ECSCompareType.Greater);
                types.Add(ECSCompareType.GreaterEqual);
                types.Add(ECSCompareType.Less);
                types.Add(ECSCompareType.LessEqual);
                types.Add(ECSCompareType.NotEqual);
            }
            else if (type == ECSParameterValueType.Float)
            {
                types.Add(ECSCompareType.LessEqual);
                types.Add(ECSCompareType.GreaterEqual);
                types.Add(ECSCompareType.NotEqual);
                types.Add(ECSCompareType.Less);
                types.Add(ECSCompareType.Greater);
            }

            return types;
        }

        private bool ShowCompareType()
        {
            // Only parameter conditions compare, and only against an existing numeric parameter;
            // State and Bool parameters are excluded.
            if (conditionType != FSMConditionType.Parameter)
            {
                return false;
            }

            if (!AIUtil.DoesParameterExist(parameterDesc))
            {
                return false;
            }
            
            var type = AIUtil.GetParameterValueType(parameterDesc);
            if (type == ECSParameterValueType.State || type == ECSParameterValueType.Bool)
            {
                return false;
            }

            return true;
        }

        private bool ShowFloat()
        {
            // Frame-type parameters and Duration conditions both use floatValue, whatever the
            // parameter's value type.
            return (conditionType == FSMConditionType.Parameter && AIUtil.DoesParameterExist(parameterDesc) &&
                (AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Frame ||
                AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Float)) || conditionType == FSMConditionType.Duration;
        }

        private bool ShowInt()
        {
            // Only plain, non-enum int parameters use intValue; enum parameters switch to
            // intEnumValue through ShowIntEnumValue.
            return conditionType == FSMConditionType.Parameter && AIUtil.DoesParameterExist(parameterDesc) &&
                   AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int
                    && !AIUtil.IsEnumParameter(parameterDesc);
        }

        private bool ShowBool()
        {
            return conditionType == FSMConditionType.Parameter && AIUtil.DoesParameterExist(parameterDesc) &&
                   AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter &&
                   AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Bool;
        }

        private bool ShowParameter()
        {
            return conditionType == FSMConditionType.Parameter;
        }

        private ValueDropdownList<ParameterDesc> GetParameterNames()
        {
            return AIUtil.GetValueDropDownEntries();
        }

        private bool ValidateParameter(ParameterDesc desc)
        {
            return AIUtil.DoesParameterExist(desc);
        }

        private bool ShowSecondaryId()
        {
            // This depends only on the parameter's key type, so it is checked even when
            // conditionType is not Parameter.
            return AIUtil.DoesParameterExist(parameterDesc) && (parameterDesc.parameterKeyType == ECSParameterKeyType.Query || parameterDesc.parameterKeyType == ECSParameterKeyType.QueryPerLocks);
        }

        private bool ValidateSecondaryId(int check)
        {
            // The minimum is enforced only while the field applies. For example, 0 fails with a
            // Query key but passes otherwise.
            if (ShowSecondaryId())
            {
                return check >= 1;
            }

            return true;
        }
        
        private bool ShowVariantId()
        {
            return conditionType == FSMConditionType.Variant;
        }

        private bool ValidateVariantId(int check)
        {
            // As with the secondary id, values below 1 fail only for Variant conditions.
            if (ShowVariantId())
            {
                return check >= 1;
            }

            return true;
        }
        
        private bool ShowIntEnumValue()
        {
            return conditionType == FSMConditionType.Parameter && AIUtil.DoesParameterExist(parameterDesc) &&
                AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int
                && AIUtil.IsEnumParameter(parameterDesc);
        }

        private ValueDropdownList<int> GetEnumValues()
        {
            // Returns an empty list rather than null when enum values don't apply, so callers
            // always get a list.
            if (!ShowIntEnumValue())
            {
                return new ValueDropdownList<int>();
            }

            return AIUtil.GetEnumValues(parameterDesc);
        }
    }
}
