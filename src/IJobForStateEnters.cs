/*
 * Job contract run per entering entity, given its state by reference and an index.
 */
using GGECS;
using GGUtil;
using Unity.Jobs.LowLevel.Unsafe;

namespace BRANETEC
{
    [BurstVerifiable]
    [JobProducerType(typeof(StateEnterExitsJobScheduler.JobStructEnters<,>))]
    public interface IJobForStateEnters<TS>
        where TS : struct, IAIStateBase
    {
        void Execute(ECSEntity entity, ref TS state, int index);
    }
}
