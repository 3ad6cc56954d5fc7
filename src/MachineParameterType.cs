/*
 * Describes one machine parameter slot by its kind and its value type.
 */
using GGECS.Parameters;
using GGUtil;

namespace BRANETEC
{
    struct MachineParameterType
    {
        public AIParameterType aiParameterType;
        public ECSParameterValueType parameterValueType;
    }
}
