/*
 * Fixed-size per-slot tables for a machine: one of parameter types and one of parameter values.
 */
using GGECS.Parameters;
using GGUtil;
using GGUtil.Misc;

namespace BRANETEC
{
    struct MachineParameterTypes
    {
        public ValueTypeArray8<MachineParameterType> types;
    }

    struct MachineParameterValues
    {
        public ValueTypeArray8<ECSParameter> parameters;
    }
}
