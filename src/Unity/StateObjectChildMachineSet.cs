/*
 * Inspector entry that gives a value to one of a machine's parameter slots, chosen by index. The
 * Show predicates check the slot's frame flag, value type and enum flag, and return false when no
 * machine is found. Each predicate reveals one matching field: intValue for plain ints,
 * intEnumValue for enum ints, boolValue for bools and floatValue for floats. randomizeOnEntry is
 * offered for floats and plain ints, and setting it hides floatValue.
 */
using GGECS.Parameters;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace BRANETEC.Unity
{
    [Serializable]
    public class StateObjectChildMachineSet
    {
        /// <summary>
        /// Slot index; the name dropdown offers slots 0 through 7, up to
        /// AIGlobal.MACHINE_PARAMS_COUNT.
        /// </summary>
        public int index;

        /// <summary>
        /// Hidden while ShowIntEnumValue is true, so an enum int shows only intEnumValue.
        /// </summary>
        [ShowIf(nameof(ShouldShowInt)), HideIf(nameof(ShowIntEnumValue))]
        public int intValue;

        [ShowIf(nameof(ShowIntEnumValue))]
        public int intEnumValue;

        [ShowIf(nameof(ShouldShowBool))]
        public bool boolValue;

        [ShowIf(nameof(ShouldShowRandomize))]
        public bool randomizeOnEntry;
        [ShowIf(nameof(ShouldShowFloat))]
        public float floatValue;

        /// <summary>
        /// Returns null when no machine is found; otherwise it lists every slot labelled with the
        /// machine's parameter name.
        /// </summary>
        private ValueDropdownList<int> GetParameterNames()
        {
            AIMachineObject aiObject = GetAIObject();
            if (aiObject == null)
                return null;

            ValueDropdownList<int> ret = new ValueDropdownList<int>();
            for (int i = 0; i < AIGlobal.MACHINE_PARAMS_COUNT; i++)
            {
                ret.Add(aiObject.GetParameterName(i), i);
            }
            return ret;
        }

        private bool ShouldShowInt()
        {
            AIMachineObject aiObject = GetAIObject();
            if (aiObject == null)
                return false;

            return !aiObject.IsFrameParameter(index) && aiObject.GetParameterValueType(index) == ECSParameterValueType.Int;
        }
        private bool ShouldShowBool()
        {
            AIMachineObject aiObject = GetAIObject();
            if (aiObject == null)
                return false;

            return !aiObject.IsFrameParameter(index) && aiObject.GetParameterValueType(index) == ECSParameterValueType.Bool;
        }
        private bool ShouldShowFloat()
        {
            AIMachineObject aiObject = GetAIObject();
            if (aiObject == null)
                return false;

            // A float set to randomize on entry hides its fixed value.
            return !aiObject.IsFrameParameter(index) && aiObject.GetParameterValueType(index) == ECSParameterValueType.Float && !randomizeOnEntry;
        }
        private bool ShouldShowRandomize()
        {
            AIMachineObject aiObject = GetAIObject();
            if (aiObject == null)
                return false;

            // Randomization is offered for non-frame floats and non-enum ints, and never for
            // bools.
            return !aiObject.IsFrameParameter(index) && (aiObject.GetParameterValueType(index) == ECSParameterValueType.Float
                || (aiObject.GetParameterValueType(index) == ECSParameterValueType.Int && !aiObject.IsEnumParameter(index)));
        }
        private static AIMachineObject GetAIObject() => null;

        /// <summary>
        /// Enum ints are detected on the machine that AIUtil reports as selected.
        /// </summary>
        private bool ShowIntEnumValue()
        {
            AIMachineObject aiObject = AIUtil.GetSelectedAI();
            if (aiObject == null)
                return false;

            return !aiObject.IsFrameParameter(index) && aiObject.GetParameterValueType(index) == ECSParameterValueType.Int && aiObject.IsEnumParameter(index);
        }

        /// <summary>
        /// Rechecks the selected machine after ShowIntEnumValue and returns an empty list rather
        /// than null when no enum applies.
        /// </summary>
        private ValueDropdownList<int> GetEnumValues()
        {
            if (!ShowIntEnumValue())
                return new ValueDropdownList<int>();

            AIMachineObject aiObject = AIUtil.GetSelectedAI();
            if (aiObject == null)
                return new ValueDropdownList<int>();

            return ECSParameterUtil.GetEnumValues(aiObject.GetEnumType(index));
        }
    }
}
