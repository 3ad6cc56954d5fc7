/*
 * Serializable assignment of a value to one machine parameter slot when a state is entered.
 * AIMachineObject.GetStateDesc reads its fields and picks the add method from the slot's type and
 * the randomize and increment flags. The private helpers ask the machine returned by
 * AIUtil.GetSelectedAI which fields apply. Each helper returns false, an empty list or null when
 * no machine is selected.
 */
using System;
using GGECS.Parameters;
using Sirenix.OdinInspector;

namespace BRANETEC.Unity
{
    [Serializable]
    public class StateObjectParamSet
    {
        /// <summary>
        /// Slot index 0 to 7 on the owning machine. GetParameterByIndex throws for any other value.
        /// </summary>
        public int index;
        public int intValue;
        public int intEnumValue;
        public bool boolValue;
        /// <summary>
        /// For non-enum ints in GetStateDesc, randomize takes precedence over incrementBy. The
        /// helpers below offer each flag only while the other is off.
        /// </summary>
        public bool randomizeOnEntry;
        public bool incrementBy;
        public float floatValue;

        /// <summary>
        /// Returns null instead of an empty list when no machine is selected.
        /// </summary>
        private ValueDropdownList<int> GetParameterNames()
        {
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return null;
            }
            var list = new ValueDropdownList<int>();

            // Only the slots SetMachineParameters actually describes are listed, so the count
            // follows additionalMachineParameters.
            var count = machineObject.additionalMachineParameters ? AIGlobal.MACHINE_PARAMS_COUNT : AIGlobal.SHORT_MACHINE_PARAMS_COUNT;
            for (var index = 0; index < count; index++)
            {
                list.Add(machineObject.GetParameterName(index), index);
            }

            return list;
        }

        private bool ShouldShowInt()
        {
            
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            // Enum ints use intEnumValue instead, and a randomized int hides the plain value
            // field.
            return !machineObject.IsFrameParameter(index) && machineObject.GetParameterValueType(index) == ECSParameterValueType.Int &&
                   !machineObject.IsEnumParameter(index) && !randomizeOnEntry;
        }

        private bool ShouldShowBool()
        {
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            return !machineObject.IsFrameParameter(index) && machineObject.GetParameterValueType(index) == ECSParameterValueType.Bool;
        }

        private bool ShouldShowFloat()
        {
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            // A randomized float hides floatValue, matching GetStateDesc, which passes no value
            // for random floats.
            return !machineObject.IsFrameParameter(index) && machineObject.GetParameterValueType(index) == ECSParameterValueType.Float &&
                   !randomizeOnEntry;
        }

        private bool ShouldShowRandomize()
        {
            
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            
            // Randomize applies to floats and to plain ints that are not incrementing; bools,
            // enums and frame slots never offer it.
            return !machineObject.IsFrameParameter(index) && (machineObject.GetParameterValueType(index) == ECSParameterValueType.Float ||
               (machineObject.GetParameterValueType(index) == ECSParameterValueType.Int && !machineObject.IsEnumParameter(index) && !incrementBy));
        }
        
        private bool ShowIntEnumValue()
        {
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            
            return !machineObject.IsFrameParameter(index) && machineObject.GetParameterValueType(index) == ECSParameterValueType.Int
                && machineObject.IsEnumParameter(index);
        }

        private bool ShouldShowIncrementBy()
        {
            
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return false;
            }
            
            // Increment applies only to plain, non-enum ints that are not randomized.
            return !machineObject.IsFrameParameter(index) && machineObject.GetParameterValueType(index) == ECSParameterValueType.Int &&
                   !machineObject.IsEnumParameter(index) &&!randomizeOnEntry;
        }

        private ValueDropdownList<int> GetEnumValues()
        {
            if (!ShowIntEnumValue())
            {
                return new ValueDropdownList<int>();
            }
            
            // The selection is queried again here because ShowIntEnumValue did not return the
            // machine.
            var machineObject = AIUtil.GetSelectedAI();
            if (machineObject == null)
            {
                return new ValueDropdownList<int>();
            }

            // The enum type comes from the slot's stored assembly-qualified name through
            // GetEnumType.
            return ECSParameterUtil.GetEnumValues(machineObject.GetEnumType(index));
        }
    }
}
