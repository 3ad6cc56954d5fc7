using GGECS;
using GGECS.Parameters;
using GGUtil;
using GGUtil.Misc;

namespace BRANETEC
{
    /// <summary>
    /// Extra parameter storage beyond the machine's own four slots, held in up to four groups of
    /// four.
    /// </summary>
    public struct AIAdditionalMachineParametersComp : IECSComponent
    {
        internal ValueTypeList4<ValueTypeArray4<ECSParameter>> parameters;
    }
}
