/*
 * Holds a parameter value, a slot index and an optional special set mode.
 */
using GGECS.Parameters;
using GGUtil;

namespace BRANETEC
{
    struct MachineParameterSet
    {
        public ECSParameter parameter;
        public byte index;
        public SpecialParameterSet specialSet;
    }
}
