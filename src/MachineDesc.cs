/*
 * Base description shared by FSM and utility machines, holding a fixed array of parameter types
 * indexed by parameter slot.
 */
using GGECS.Parameters;

namespace BRANETEC
{
    public abstract class MachineDesc
    {
        #region Fields
        #endregion

        #region Properties

        internal abstract bool isCompletable { get; }

        #endregion


        /// <summary>
        /// index must be 0 to 7; otherwise the array access throws IndexOutOfRangeException.
        /// </summary>
        public void SetParameterValueType(int index, ECSParameterValueType type)
        {
            MachineParameterType parameterType = default;
            parameterType.aiParameterType       = AIParameterType.Parameter;
            parameterType.parameterValueType    = type;
            machineParameterTypes[index]        = parameterType;
        }

        /// <summary>
        /// Frame parameters are always recorded with the Int value type.
        /// </summary>
        public void SetFrameParameter(int index)
        {
            MachineParameterType parameterType = default;
            parameterType.aiParameterType       = AIParameterType.Frame;
            parameterType.parameterValueType    = ECSParameterValueType.Int;
            machineParameterTypes[index]        = parameterType;
        }

        /// <summary>
        /// Slots that are never set keep the default MachineParameterType.
        /// </summary>
        internal MachineParameterType[] machineParameterTypes = new MachineParameterType[AIManagerDefines.maxParameters];
    }
}
