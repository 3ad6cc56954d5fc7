// Stand-in for the in-house ECS framework's core (GGECS): the world, entities and their components,
// component type ids, queries, the entity command buffer and the command buffers that systems fill.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GGECS.Systems;
using GGUtil.Serialization;
using Unity.Collections;
using Unity.Jobs;

namespace GGECS
{
    public interface IECSComponent { }
    public interface IECSSharedComponent { }
    public interface IECSBuffer { }
    public interface IECSStaticExternalData { }

    public interface IECSBufferSystem<T> where T : struct, IECSBuffer
    {
        T GetBuffer();
    }

    public class InvalidHandleException : Exception
    {
        public InvalidHandleException(string message) : base(message) { }
    }

    public struct ECSEntity : IEquatable<ECSEntity>
    {
        public int index;
        public int version;

        public bool Equals(ECSEntity other) => index == other.index && version == other.version;
        public override bool Equals(object obj) => obj is ECSEntity other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(index, version);
    }

    /// <summary>
    /// The struct types of the loaded assemblies that implement IECSComponent or
    /// IECSSharedComponent, in a stable order; the type at list index i has component id i + 1.
    /// </summary>
    public static class TypeManager
    {
        private static List<Type> _types;
        private static Dictionary<Type, int> _ids;

        private static List<Type> types
        {
            get
            {
                if (_types == null)
                {
                    _types = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(GetLoadableTypes)
                        .Where(t => t.IsValueType && !t.IsGenericTypeDefinition &&
                                    (typeof(IECSComponent).IsAssignableFrom(t) || typeof(IECSSharedComponent).IsAssignableFrom(t)))
                        .OrderBy(t => t.FullName, StringComparer.Ordinal)
                        .ThenBy(t => t.Assembly.FullName, StringComparer.Ordinal)
                        .ToList();
                    _ids = new Dictionary<Type, int>();
                    for (int i = 0; i < _types.Count; i++)
                        _ids[_types[i]] = i + 1;
                }

                return _types;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public static int numOfTypes => types.Count;

        public static List<Type> GetTypes() => new List<Type>(types);

        internal static int GetId(Type type) => types != null && _ids.TryGetValue(type, out int id) ? id : 0;

        internal static Type GetType(ECSComponentId id) => types[id.id - 1];
    }

    public struct ECSComponentId : IEquatable<ECSComponentId>
    {
        public readonly int id;

        public ECSComponentId(int id)
        {
            this.id = id;
        }

        public bool isValid => id != 0;
        public bool isEmpty => id == 0;

        public static ECSComponentId GetId<T>() => IdCache<T>.id;
        public static ECSComponentId GetId(Type type) => new ECSComponentId(TypeManager.GetId(type));

        public bool Equals(ECSComponentId other) => id == other.id;
        public override bool Equals(object obj) => obj is ECSComponentId other && Equals(other);
        public override int GetHashCode() => id;

        private static class IdCache<T>
        {
            public static readonly ECSComponentId id = GetId(typeof(T));
        }
    }

    public struct CompType
    {
        public ECSComponentId compId;

        public static CompType ReadWrite(Type type) => new CompType { compId = ECSComponentId.GetId(type) };
        public static CompType ReadWrite<T>() => ReadWrite(typeof(T));
        public static CompType ReadOnly<T>() => ReadWrite(typeof(T));
    }

    /// <summary>
    /// A component's value together with its type id, as a state hands it to the command buffer.
    /// </summary>
    public struct ComponentData : IDisposable
    {
        public ECSComponentId id;
        public object data;

        public static ComponentData Create<T>(T comp, Allocator allocator) where T : struct
        {
            return new ComponentData { id = ECSComponentId.GetId<T>(), data = comp };
        }

        public void Dispose()
        {
            data = null;
        }
    }

    public class EntityQueryDesc
    {
        public EntityQueryDesc(params CompType[] types) { }
    }

    /// <summary>
    /// Matches the entities that hold every component of its types, in creation order.
    /// </summary>
    public class EntityQueryBase
    {
        internal EntityManager manager;
        internal CompType[] types;

        internal List<ECSEntity> GetEntities()
        {
            return manager.entities.Where(e => types.All(t => manager.Has(e, t.compId))).ToList();
        }

        public JobHandle ScheduleRunQuery(out NativeList<ArchetypeChunk> chunks, JobHandle dependsOn)
        {
            chunks = new NativeList<ArchetypeChunk>(Allocator.TempJob);
            chunks.Add(new ArchetypeChunk { entities = new NativeArray<ECSEntity>(GetEntities().ToArray()) });
            return dependsOn;
        }
    }

    public struct ChunkEntitiesRequest { }

    public struct ArchetypeChunk
    {
        internal NativeArray<ECSEntity> entities;

        public NativeArray<ECSEntity> GetEntities(ChunkEntitiesRequest request) => entities;
    }

    /// <summary>
    /// Stores every entity's components by component id.
    /// </summary>
    public class EntityManager
    {
        internal readonly List<ECSEntity> entities = new List<ECSEntity>();
        private readonly Dictionary<ECSEntity, Dictionary<int, object>> _components = new Dictionary<ECSEntity, Dictionary<int, object>>();

        public uint worldVersion { get; internal set; } = 1;

        public ECSEntity CreateEntity()
        {
            var entity = new ECSEntity { index = entities.Count, version = 1 };
            entities.Add(entity);
            _components[entity] = new Dictionary<int, object>();
            return entity;
        }

        internal ECSEntity CreateEntity(NativeCreateEntityDesc desc)
        {
            ECSEntity entity = CreateEntity();
            foreach (ECSComponentId id in desc.archetype.comps)
            {
                Set(entity, id, desc.data.TryGetValue(id.id, out object data) ? data : Activator.CreateInstance(TypeManager.GetType(id)));
            }

            return entity;
        }

        public void SetComponent<T>(ECSEntity entity, T component) where T : struct => Set(entity, ECSComponentId.GetId<T>(), component);
        public T GetComponent<T>(ECSEntity entity) where T : struct => (T)_components[entity][ECSComponentId.GetId<T>().id];
        public bool HasComponent<T>(ECSEntity entity) where T : struct => Has(entity, ECSComponentId.GetId<T>());

        public EntityQueryBase CreateDefaultEntityQuery(params CompType[] types) => new EntityQueryBase { manager = this, types = types };

        public JobHandle DestroyEntityQuery(EntityQueryBase query, JobHandle dependsOn) => dependsOn;

        internal bool Exists(ECSEntity entity) => _components.ContainsKey(entity);

        internal bool Has(ECSEntity entity, ECSComponentId id) => _components.TryGetValue(entity, out var comps) && comps.ContainsKey(id.id);

        internal bool TryGet(ECSEntity entity, ECSComponentId id, out object component)
        {
            component = null;
            return _components.TryGetValue(entity, out var comps) && comps.TryGetValue(id.id, out component);
        }

        internal void Set(ECSEntity entity, ECSComponentId id, object component)
        {
            if (!id.isValid)
                throw new ArgumentException($"{component.GetType()} is not a component type");
            _components[entity][id.id] = component;
        }

        internal void Remove(ECSEntity entity, ECSComponentId id) => _components[entity].Remove(id.id);
    }

    public class EntityArchetypeDesc
    {
        internal readonly List<ECSComponentId> comps = new List<ECSComponentId>();

        public void AddComp<T>() where T : struct
        {
            var id = ECSComponentId.GetId<T>();
            if (!comps.Contains(id))
                comps.Add(id);
        }
    }

    public class NativeCreateEntityDesc
    {
        internal readonly EntityArchetypeDesc archetype;
        internal readonly Dictionary<int, object> data = new Dictionary<int, object>();

        public NativeCreateEntityDesc(EntityArchetypeDesc archetype)
        {
            this.archetype = archetype;
        }

        public void AddToArchetype<T>() where T : struct => archetype.AddComp<T>();

        public void SetComponentData<T>(T component) where T : struct => data[ECSComponentId.GetId<T>().id] = component;
    }

    public struct ComponentFromEntity<T> where T : struct
    {
        internal EntityManager manager;

        public bool IsEntityValidAndNotDestroying(ECSEntity entity) => manager.Exists(entity);

        public bool TryGetComponent(ECSEntity entity, out T component)
        {
            bool found = manager.TryGet(entity, ECSComponentId.GetId<T>(), out object value);
            component = found ? (T)value : default;
            return found;
        }

        public void SetComponent(ECSEntity entity, T component, uint version) => manager.Set(entity, ECSComponentId.GetId<T>(), component);
    }

    public struct EntityManagerTransaction
    {
        internal EntityManager manager;

        public T GetComponent<T>(ECSEntity entity) where T : struct => manager.GetComponent<T>(entity);
        public void SetComponent<T>(ECSEntity entity, T component) where T : struct => manager.SetComponent(entity, component);
        public bool HasComponent(ECSEntity entity, ECSComponentId id) => manager.Has(entity, id);
        public void RemoveComponent(ECSEntity entity, ECSComponentId id) => manager.Remove(entity, id);
    }

    /// <summary>
    /// A handle to a queue shared by all its copies; each item keeps the sort index it was queued
    /// with.
    /// </summary>
    public struct CommandBufferQueue<T> where T : struct
    {
        internal List<(int index, T item)> items;

        public void Enqueue(T item, int index) => items.Add((index, item));
    }

    public class CommandBuffer<T> : IDisposable where T : struct
    {
        private CommandBufferQueue<T> _queue = new CommandBufferQueue<T> { items = new List<(int, T)>() };

        public CommandBufferQueue<T> GetQueue() => _queue;
        public CommandBufferQueue<T> GetQueueCached() => _queue;
        public void UpdateQueue(ref CommandBufferQueue<T> queue) => queue = _queue;
        public bool IsBufferEmpty() => _queue.items.Count == 0;

        /// <summary>
        /// Moves the queued items into items, ordered by sort index when sort is true (items with
        /// the same index keep their queued order), and empties the queue.
        /// </summary>
        public JobHandle ScheduleProcessQueue(NativeList<T> items, bool sort, JobHandle dependsOn)
        {
            var queued = sort ? _queue.items.OrderBy(q => q.index).ToList() : _queue.items;
            foreach (var q in queued)
                items.Add(q.item);
            _queue.items.Clear();
            return dependsOn;
        }

        public void Dispose() => _queue.items.Clear();
    }

    internal struct EntityCommand
    {
        public ECSEntity entity;
        public ECSComponentId id;
        public object data;
        public bool remove;
    }

    public struct EntityCommandBuffer : IECSBuffer
    {
        internal CommandBufferQueue<EntityCommand> queue;

        public void EnqueueAddComponent(ECSEntity entity, object data, ECSComponentId id, int sortIndex)
        {
            queue.Enqueue(new EntityCommand { entity = entity, id = id, data = data }, sortIndex);
        }

        public void EnqueueRemoveComponent(ECSEntity entity, ECSComponentId id, int sortIndex)
        {
            queue.Enqueue(new EntityCommand { entity = entity, id = id, remove = true }, sortIndex);
        }

        public int GetEntitySeed(ECSEntity entity) => GGUtil.Math.MathUtil.GetRandomSeed(entity.index + 1, entity.version);
    }

    /// <summary>
    /// Plays the world's queued entity commands back in sort-index order.
    /// </summary>
    public class EntityCommandSystem
    {
        private readonly EntityManager _manager;
        internal readonly CommandBuffer<EntityCommand> buffer = new CommandBuffer<EntityCommand>();

        internal EntityCommandSystem(EntityManager manager)
        {
            _manager = manager;
        }

        public void Update()
        {
            var commands = new NativeList<EntityCommand>(Allocator.Temp);
            buffer.ScheduleProcessQueue(commands, true, default);
            for (int i = 0; i < commands.Length; i++)
            {
                EntityCommand command = commands[i];
                if (!_manager.Exists(command.entity))
                    continue;
                if (command.remove)
                    _manager.Remove(command.entity, command.id);
                else
                    _manager.Set(command.entity, command.id, command.data);
            }

            _manager.worldVersion++;
        }
    }

    public class ECSWorld
    {
        private readonly List<SystemBase> _systems = new List<SystemBase>();
        private bool _started;

        public EntityManager entityManager { get; } = new EntityManager();
        public EntityCommandSystem entityCmdSystem { get; }

        public ECSWorld()
        {
            entityCmdSystem = new EntityCommandSystem(entityManager);
        }

        public T CreateSystem<T>(params object[] args) where T : SystemBase
        {
            var system = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            system.world = this;
            _systems.Add(system);
            if (_started)
            {
                system.Create();
                system.Start();
                system.Ready();
            }

            return system;
        }

        public T GetOrCreateSystem<T>() where T : SystemBase => GetSystem<T>() ?? CreateSystem<T>();

        public T GetSystem<T>() where T : class => _systems.OfType<T>().FirstOrDefault();

        public List<T> GetSystems<T>() where T : class => _systems.OfType<T>().ToList();

        /// <summary>
        /// Host call: runs OnCreate on every system in creation order, then OnStart, then OnReady.
        /// </summary>
        public void Start()
        {
            _started = true;
            var systems = _systems.ToList();
            systems.ForEach(s => s.Create());
            systems.ForEach(s => s.Start());
            systems.ForEach(s => s.Ready());
        }

        public void CompleteAllJobs() { }

        public EntityManagerTransaction GetTransaction(out JobHandle handle)
        {
            handle = default;
            return new EntityManagerTransaction { manager = entityManager };
        }

        public void AddTransactionDependency(JobHandle handle) { }

        /// <summary>
        /// Host call: what every system writes in OnSerialize, in creation order.
        /// </summary>
        public byte[] Serialize()
        {
            var writer = new BinaryValueWriter();
            _systems.ForEach(s => s.Serialize(writer));
            return writer.ToArray();
        }

        /// <summary>
        /// Host call: hands a save made by Serialize back to every system's OnDeserialize.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            var reader = new BinaryValueReader(data);
            _systems.ForEach(s => s.Deserialize(reader));
        }
    }
}
