// Stand-in for the in-house ECS framework's systems and jobs (GGECS.Systems): system life and
// update, external data and buffers looked up from the systems that provide them, and job
// producers that run at once on the calling thread.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GGUtil.Serialization;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;

namespace GGECS.Systems
{
    internal interface IExternalDataSource<T> where T : struct
    {
        T GetExternalData();
    }

    public abstract class SystemBase
    {
        public ECSWorld world { get; internal set; }
        public EntityManager entityManager => world.entityManager;

        protected virtual void OnCreate() { }
        protected virtual void OnStart() { }
        protected virtual void OnReady() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSerialize<T>(T writer) where T : ISerializationWriter { }
        protected virtual void OnDeserialize<T>(T reader) where T : ISerializationReader { }

        internal void Create() => OnCreate();
        internal void Start() => OnStart();
        internal void Ready() => OnReady();
        internal void Serialize(BinaryValueWriter writer) => OnSerialize(writer);
        internal void Deserialize(BinaryValueReader reader) => OnDeserialize(reader);

        public abstract void Update();

        // Declarations of what a system touches only order work across threads; jobs run at once
        // here, so they are recorded nowhere.
        protected void AddUsesComponents(params CompType[] types) { }
        protected void AddUsesDependenciesFrom<T>(List<T> systems) { }
        protected void UsesExternalData<T>(bool readOnly) { }
        protected void UsesBuffer<T>() { }
        protected void ConsumesBuffer<T>() { }
        protected void RegisterEntityQuery(EntityQueryBase query, EntityQueryDesc desc, int count) { }

        protected EntityQueryBase CreateDefaultEntityQuery(params CompType[] types) => entityManager.CreateDefaultEntityQuery(types);

        protected ChunkEntitiesRequest GetChunkEntitiesRequest() => default;

        public ComponentFromEntity<T> GetComponentFromEntity<T>(bool readOnly = false) where T : struct
        {
            return new ComponentFromEntity<T> { manager = entityManager };
        }

        protected T GetExternalData<T>(bool readOnly) where T : struct
        {
            var source = world.GetSystem<IExternalDataSource<T>>();
            if (source == null)
                throw new InvalidOperationException($"No system provides {typeof(T).Name}");
            return source.GetExternalData();
        }

        protected T GetBuffer<T>() where T : struct, IECSBuffer
        {
            if (typeof(T) == typeof(EntityCommandBuffer))
                return (T)(object)new EntityCommandBuffer { queue = world.entityCmdSystem.buffer.GetQueue() };

            var system = world.GetSystem<IECSBufferSystem<T>>();
            if (system == null)
                throw new InvalidOperationException($"No system provides {typeof(T).Name}");
            return system.GetBuffer();
        }
    }

    public abstract class ComponentSystem : SystemBase
    {
        protected virtual void OnUpdate() { }

        public override void Update() => OnUpdate();
    }

    public abstract class JobComponentSystem : SystemBase
    {
        protected virtual JobHandle OnUpdate(JobHandle inputDeps) => inputDeps;

        public override void Update() => OnUpdate(default).Complete();
    }

    public abstract class JobComponentSystemBase : ComponentSystem
    {
        private JobHandle _dependencies;

        protected JobHandle GetSystemDependencies() => _dependencies;
        protected void SetSystemDependencies(JobHandle dependencies) => _dependencies = dependencies;
    }

    public abstract class JobStaticExternalDataSystem<T> : JobComponentSystemBase, IExternalDataSource<T> where T : struct, IECSStaticExternalData
    {
        protected abstract T GetStaticExternalData();

        T IExternalDataSource<T>.GetExternalData() => GetStaticExternalData();
    }

    public class SystemGroup : ComponentSystem
    {
        private readonly List<SystemBase> _systems = new List<SystemBase>();

        public void AddSystem(SystemBase system) => _systems.Add(system);

        protected override void OnUpdate()
        {
            foreach (var system in _systems)
                system.Update();
        }
    }

    public interface IJobForEach1<T> where T : struct
    {
        void Execute(ECSEntity entity, int index, ref T component);
    }

    public static class JobForEachExtensions
    {
        /// <summary>
        /// Runs the job on every entity of the query and stores each component back.
        /// </summary>
        public static JobHandle Schedule<T>(this IJobForEach1<T> job, EntityQueryBase query, JobHandle dependsOn) where T : struct
        {
            var fromEntity = new ComponentFromEntity<T> { manager = query.manager };
            List<ECSEntity> entities = query.GetEntities();
            for (int i = 0; i < entities.Count; i++)
            {
                fromEntity.TryGetComponent(entities[i], out T component);
                job.Execute(entities[i], i, ref component);
                fromEntity.SetComponent(entities[i], component, 0);
            }

            return dependsOn;
        }
    }

    public interface IJobData
    {
        bool runParallel { get; }
        int count { get; }
        void Execute(int index);
    }

    public static class ScheduleCache<TData, TJob> where TData : struct, IJobData
    {
        public delegate void ExecuteJobFunction(ref TData data, IntPtr additionalPtr, IntPtr bufferRangePatchData, ref JobRanges ranges, int jobIndex);

        private static IntPtr _reflectionData;

        /// <summary>
        /// Registers, once, the runner that JobsUtility.Schedule calls with the job data's address.
        /// </summary>
        public static unsafe IntPtr Initialize(bool isParallel, ExecuteJobFunction function)
        {
            if (_reflectionData == IntPtr.Zero)
            {
                Action<IntPtr> run = address =>
                {
                    var ranges = new JobRanges();
                    function(ref Unsafe.AsRef<TData>((void*)address), IntPtr.Zero, IntPtr.Zero, ref ranges, 0);
                };
                _reflectionData = GCHandle.ToIntPtr(GCHandle.Alloc(run));
            }

            return _reflectionData;
        }
    }

    public static class JobScheduleUtil
    {
        public static JobHandle ScheduleJobSingle<TData, TJob>(TData data, ScheduleMode mode, ScheduleCache<TData, TJob>.ExecuteJobFunction function, JobHandle dependsOn)
            where TData : struct, IJobData
        {
            var ranges = new JobRanges();
            function(ref data, IntPtr.Zero, IntPtr.Zero, ref ranges, 0);
            return dependsOn;
        }

        public static void ExecuteJobExecutor<TData>(TData data, IntPtr bufferRangePatchData, ref JobRanges ranges, int jobIndex) where TData : struct, IJobData
        {
            for (int i = 0, count = data.count; i < count; i++)
                data.Execute(i);
        }
    }
}
