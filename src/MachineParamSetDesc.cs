/*
 * Pairs a parameter set with its AI parameter kind and value type.
 */
using GGECS.Parameters;

namespace BRANETEC
{
    struct MachineParamSetDesc
    {
        public AIParameterType aiParameterType;
        public ECSParameterValueType parameterValueType;
        public MachineParameterSet set;
    }
}
