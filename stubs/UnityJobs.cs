// Stand-in for Unity's Jobs and Burst packages (Unity.Jobs, Unity.Jobs.LowLevel.Unsafe,
// Unity.Burst): jobs run when scheduled, on the calling thread, and hand back a completed handle.
using System;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
    }

    public interface IJob
    {
        void Execute();
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            return default;
        }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class JobProducerTypeAttribute : Attribute
    {
        public JobProducerTypeAttribute(Type producerType) { }
    }

    public enum ScheduleMode
    {
        Run,
        Parallel,
    }

    public struct JobRanges { }

    public static unsafe class JobsUtility
    {
        public struct JobScheduleParameters
        {
            internal void* jobData;
            internal IntPtr reflectionData;
            internal JobHandle dependency;
            internal ScheduleMode scheduleMode;

            public JobScheduleParameters(void* jobData, IntPtr reflectionData, JobHandle dependsOn, ScheduleMode scheduleMode)
            {
                this.jobData        = jobData;
                this.reflectionData = reflectionData;
                this.dependency     = dependsOn;
                this.scheduleMode   = scheduleMode;
            }
        }

        /// <summary>
        /// The reflection data is a handle to the runner that its producer registered; the runner
        /// executes the job data found at the given address.
        /// </summary>
        public static JobHandle Schedule(ref JobScheduleParameters parameters)
        {
            var run = (Action<IntPtr>)GCHandle.FromIntPtr(parameters.reflectionData).Target;
            run((IntPtr)parameters.jobData);
            return default;
        }
    }
}
