/*
 * Schedules jobs that visit only the entities that entered or exited one AI state component type
 * TS. Each Data struct reads the entity list at index id - 1 of TS's component id, skips entities
 * that are invalid, being destroyed or lacking TS, and calls the user job for the rest. Enter jobs
 * get the component by ref and have it written back with the world version. Exit jobs only read
 * it. Schedule, ScheduleFast and Run differ only in how the Data struct is handed to the job
 * system.
 */
using GGECS;
using GGECS.Systems;
using GGUtil.Containers;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;

//Doing the JobScheduler inline for state specific componentSystems, we have to do this because we need to use the jobRanges to access our 
//desired entities off their entitiesByStateId count.
//based on JobStruct in ECS code, but as an IJobData for custom specifying to the entitiesByStateId list order
namespace BRANETEC
{
    public static class StateEnterExitsJobScheduler
    {
        /// <summary>
        /// Job wrapper for enter handlers of state type TS.
        /// </summary>
        public struct JobStructEnters<TJ, TS> where TJ : struct, IJobForStateEnters<TS> where TS : struct, IAIStateBase
        {
            public struct Data : IJobData
            {
                public bool runParallel => false;
                /// <summary>
                /// Component id 0 is reserved, so a state type with id 5 reads list 4.
                /// </summary>
                public int count => entities[ECSComponentId.GetId<TS>().id - 1].Length; //component id 0 is the location comp id

                [ReadOnly]
                public NativeList<UnsafeNativeList<ECSEntity>> entities;
                public ComponentFromEntity<TS> stateComp;
                public uint worldVersion;
                public TJ job;

                public void Execute(int index)
                {
                    var ents = entities[ECSComponentId.GetId<TS>().id - 1];
                    var entity = ents[index];
                    // Entities destroyed or stripped of TS after being listed are skipped without
                    // calling the job.
                    if (stateComp.IsEntityValidAndNotDestroying(entity) && stateComp.TryGetComponent(entity, out var comp))
                    {
                        job.Execute(entity, ref comp, index);
                        // Writes back any change the job made through its ref parameter, stamped
                        // with the world version captured at schedule time.
                        stateComp.SetComponent(entity, comp, worldVersion);
                    }
                }
            }

            /// <summary>
            /// Entry point registered with the job system; it forwards to the shared executor with
            /// this job's ranges.
            /// </summary>
            public static void Execute(ref Data data, System.IntPtr additionalPtr, System.IntPtr bufferRangePatchData,
                ref JobRanges ranges, int jobIndex)
            {
                JobScheduleUtil.ExecuteJobExecutor(data, bufferRangePatchData, ref ranges, jobIndex);
            }

            /// <summary>
            /// Cached once per TJ and TS pair so scheduling does not create a new delegate each
            /// time.
            /// </summary>
            public static readonly ScheduleCache<Data, TJ>.ExecuteJobFunction EXECUTE_FUNC = Execute;
        }

        //The schedules below are what changes between the old schedules and the new one
        public static JobHandle Schedule<TJ, TS>(this TJ job, StateEnters enters, JobHandle handle) where TJ : struct, IJobForStateEnters<TS> where TS : struct, IAIStateBase
        {
            JobStructEnters<TJ, TS>.Data data = job.GetStateEntersData<TJ, TS>(enters);
            // Must be set before scheduling because GetStateEntersData leaves worldVersion at 0.
            data.worldVersion = enters.system.entityManager.worldVersion;
            return JobScheduleUtil.ScheduleJobSingle(data, ScheduleMode.Parallel, JobStructEnters<TJ, TS>.EXECUTE_FUNC, handle);
        }

        /// <summary>
        /// Bundles the job with the enter lists and component access; callers still need to set
        /// worldVersion.
        /// </summary>
        public static JobStructEnters<TJ, TS>.Data GetStateEntersData<TJ, TS>(this TJ job, StateEnters enters)
            where TJ : struct, IJobForStateEnters<TS> where TS : struct, IAIStateBase
        {
            return new JobStructEnters<TJ, TS>.Data()
            {
                job = job,
                entities = enters.entities,
                stateComp = enters.system.GetComponentFromEntity<TS>()
            };
        }

        /// <summary>
        /// Schedules straight through JobsUtility using the address of the caller's data, also
        /// setting worldVersion.
        /// </summary>
        public static unsafe JobHandle ScheduleFast<TJ, TS>(this ref JobStructEnters<TJ, TS>.Data data, StateEnters enters, JobHandle handle)
            where TJ : struct, IJobForStateEnters<TS> where TS : struct, IAIStateBase
        {
            data.worldVersion = enters.system.entityManager.worldVersion;
            var schedulerParams = new JobsUtility.JobScheduleParameters(
                UnsafeUtility.AddressOf(ref data),
                ScheduleCache<JobStructEnters<TJ, TS>.Data, TJ>.Initialize(false, JobStructEnters<TJ, TS>.EXECUTE_FUNC),
                handle,
                ScheduleMode.Parallel);
            return JobsUtility.Schedule(ref schedulerParams);
        }

        public static JobHandle Run<TJ, TS>(this TJ job, StateEnters enters) where TJ : struct, IJobForStateEnters<TS> where TS : struct, IAIStateBase
        {
            JobStructEnters<TJ, TS>.Data data = job.GetStateEntersData<TJ, TS>(enters);
            data.worldVersion = enters.system.entityManager.worldVersion;
            // Run mode with a default handle, so there is no input dependency.
            return JobScheduleUtil.ScheduleJobSingle(data, ScheduleMode.Run, JobStructEnters<TJ, TS>.EXECUTE_FUNC, default);
        }

        /// <summary>
        /// Exit jobs need no world version because they never write the component back.
        /// </summary>
        public static JobHandle Schedule<TJ, TS>(this TJ job, StateExits exits, JobHandle handle) where TJ : struct, IJobForStateExits<TS> where TS : struct, IAIStateBase
        {
            return JobScheduleUtil.ScheduleJobSingle(job.GetStateExitsData<TJ, TS>(exits), ScheduleMode.Parallel,
                JobStructExits<TJ, TS>.EXECUTE_FUNC, handle);
        }

        public static JobStructExits<TJ, TS>.Data GetStateExitsData<TJ, TS>(this TJ job, StateExits exits) where TJ : struct, IJobForStateExits<TS> where TS : struct, IAIStateBase
        {
            return new JobStructExits<TJ, TS>.Data()
            {
                job = job,
                entities = exits.entities,
                stateComp = exits.system.GetComponentFromEntity<TS>()
            };
        }

        /// <summary>
        /// Exit counterpart of JobStructEnters; the component is read-only and passed to the job by
        /// value.
        /// </summary>
        public struct JobStructExits<TJ, TS> where TJ : struct, IJobForStateExits<TS> where TS : struct, IAIStateBase
        {
            public struct Data : IJobData
            {
                public bool runParallel => false;

                public int count
                {
                    get
                    {
                        return entities[ECSComponentId.GetId<TS>().id - 1].Length;
                    }
                }

                [ReadOnly]
                public NativeList<UnsafeNativeList<ECSEntity>> entities;
                [ReadOnly]
                public ComponentFromEntity<TS> stateComp;
                public TJ job;

                public void Execute(int index)
                {
                    var ents = entities[ECSComponentId.GetId<TS>().id - 1];
                    var entity = ents[index];
                    if (stateComp.IsEntityValidAndNotDestroying(entity) && stateComp.TryGetComponent(entity, out var comp))
                    {
                        // No SetComponent follows, so changes the job makes to comp are not
                        // stored.
                        job.Execute(entity, comp, index);
                    }
                }
            }

            public static void Execute(ref Data data, System.IntPtr additionalPtr, System.IntPtr bufferRangePatchData,
                ref JobRanges ranges, int jobIndex)
            {
                JobScheduleUtil.ExecuteJobExecutor(data, bufferRangePatchData, ref ranges, jobIndex);
            }

            public static readonly ScheduleCache<Data, TJ>.ExecuteJobFunction EXECUTE_FUNC = Execute;
        }

        /// <summary>
        /// Unlike the enter version, this takes no StateExits because no world version is needed.
        /// </summary>
        public static unsafe JobHandle ScheduleFast<TJ, TS>(this ref JobStructExits<TJ, TS>.Data data, JobHandle handle)
            where TJ : struct, IJobForStateExits<TS> where TS : struct, IAIStateBase
        {
            var schedulerParams = new JobsUtility.JobScheduleParameters(
                UnsafeUtility.AddressOf(ref data),
                ScheduleCache<JobStructExits<TJ, TS>.Data, TJ>.Initialize(false, JobStructExits<TJ, TS>.EXECUTE_FUNC),
                handle,
                ScheduleMode.Parallel);
            return JobsUtility.Schedule(ref schedulerParams);
        }

        public static JobHandle Run<TJ, TS>(this TJ job, StateExits exits) where TJ : struct, IJobForStateExits<TS> where TS : struct, IAIStateBase
        {
            return JobScheduleUtil.ScheduleJobSingle(job.GetStateExitsData<TJ, TS>(exits), ScheduleMode.Run, JobStructExits<TJ, TS>.EXECUTE_FUNC, default);
        }
    }
}
