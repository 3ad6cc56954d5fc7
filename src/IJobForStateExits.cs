/*
 * Job contract run per exiting entity, given a copy of its state and an index.
 */
using GGECS;
using GGUtil;
using Unity.Jobs.LowLevel.Unsafe;

namespace BRANETEC
{
    [BurstVerifiable]
    [JobProducerType(typeof(StateEnterExitsJobScheduler.JobStructExits<,>))]
    public interface IJobForStateExits<TS>
        where TS : struct, IAIStateBase
    {
        void Execute(ECSEntity entity, TS state, int index);
    }
}
