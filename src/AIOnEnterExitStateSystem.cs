/*
 * Collects AI state enter and exit events that jobs queue through StateEnterExitBuffer and hands
 * them to every IAIEnterExitStateSystem. OnUpdate drains the queue into a temporary list and a job
 * sorts the events into persistent per-component-type lists, one list of entities for enters and
 * one for exits. UpdateExits and UpdateEnters then let each handler schedule work over those
 * lists, in the order given by AIEnterExitSystemOrderAttribute, chaining each job handle into the
 * next. The lists are cleared and refilled on every run, not reallocated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GGECS;
using GGECS.Systems;
using GGUtil;
using GGUtil.Containers;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Profiling;

namespace BRANETEC {
  internal class AIOnEnterExitStateSystem : JobComponentSystemBase, IECSBufferSystem<StateEnterExitBuffer> {
    #region vars

    private CommandBuffer<QueuedStateEnterExit>      _buffer;
    private List<IAIEnterExitStateSystem>            _systems;

    /// <summary>
    /// Both lists hold one entity list per registered component type, indexed by component id minus
    /// one.
    /// </summary>
    private NativeList<UnsafeNativeList<ECSEntity>> _enters, _exits;

    public bool externalDataMustBeUpdatedEveryFrame => false;
    
    
    //Profiling
    private CustomSampler _onEntersSampler;
    private CustomSampler _onExitsSampler;

    #endregion
    #region funcs

    protected override void OnCreate() {
      _buffer = new CommandBuffer<QueuedStateEnterExit>();

      _enters = new NativeList<UnsafeNativeList<ECSEntity>>(TypeManager.numOfTypes, Allocator.Persistent);
      _exits  = new NativeList<UnsafeNativeList<ECSEntity>>(TypeManager.numOfTypes, Allocator.Persistent);
      // Every type gets a bucket, even types that are not AI states, so that id-minus-one indexing
      // never goes out of range.
      for (int i = 0; i < TypeManager.numOfTypes; i++) {
        _enters.Add(new UnsafeNativeList<ECSEntity>(Allocator.Persistent));
        _exits.Add(new UnsafeNativeList<ECSEntity>(Allocator.Persistent));
      }

      _onEntersSampler = CustomSampler.Create(nameof(AIOnEnterExitStateSystem) + ".UpdateEnters");
      _onExitsSampler  = CustomSampler.Create(nameof(AIOnEnterExitStateSystem) + ".UpdateExits");

      ConsumesBuffer<StateEnterExitBuffer>();
    }

    protected override void OnStart() {
      _systems = world.GetSystems<IAIEnterExitStateSystem>();
      // List.Sort is not stable, so handlers with the same order value have no fixed relative
      // order.
      _systems.Sort(CompareSystemOrders);

      List<Type>    types    = TypeManager.GetTypes();
      List<CompType> compTypes = new List<CompType>();
      for (int i = 0; i < types.Count; i++) {
        Type   type     = types[i];

        // Declares read/write use of every AI state component type that has a real component id.
        if (TypeUtil.Implements(type, typeof(IAIStateBase))) {
          var compType = CompType.ReadWrite(type);
          var compId = compType.compId;
          if (!compId.isEmpty) {
            compTypes.Add(compType);
          }
        }
      }

      AddUsesComponents(compTypes.ToArray());
    }

    protected override void OnReady() {
      var enters = new StateEnters {
        system   = this,
        entities = _enters
      };

      var exits = new StateExits {
        system   = this,
        entities = _exits
      };

      int count = _systems.Count;
      for (int i = 0; i < count; i++) {
        // Every handler receives the same persistent bucket lists that the bucketing job refills
        // each update.
        _systems[i].BuildCachedEnterExitJobDatas(enters, exits);
      }

      AddUsesDependenciesFrom(_systems);
    }

    protected override void OnDestroy() {
      for (int i = 0; i < _enters.Length; i++) {
        _enters[i].Dispose();
        _exits[i].Dispose();
      }

      _enters.Dispose();
      _exits.Dispose();

      _buffer.Dispose();
    }

    protected override void OnUpdate() {
      JobHandle systemDeps = GetSystemDependencies();

      NativeList<QueuedStateEnterExit> items = new NativeList<QueuedStateEnterExit>(Allocator.TempJob);
      // The drained items, the bucketing job and the disposal of the temporary list are chained on
      // one handle, so the list is freed only after the job has read it.
      systemDeps = _buffer.ScheduleProcessQueue(items, true, systemDeps);

      ProcessBufferedItemsJob itemJob = new ProcessBufferedItemsJob {
        enters = _enters,
        exits  = _exits,
        items  = items
      };

      systemDeps = itemJob.Schedule(systemDeps);
      systemDeps = items.Dispose(systemDeps);

      SetSystemDependencies(systemDeps);
    }

    public void UpdateBuffer(ref StateEnterExitBuffer buffer) {
      _buffer.UpdateQueue(ref buffer.queue);
    }

    public StateEnterExitBuffer GetBuffer() {
      return new StateEnterExitBuffer(_buffer.GetQueue());
    }

    public StateEnterExitBuffer GetBufferCached() {
      return new StateEnterExitBuffer(_buffer.GetQueueCached());
    }

    /// <summary>
    /// Jobs may still be writing to the queue, so all jobs complete before it is inspected.
    /// </summary>
    public bool IsBufferEmpty() {
      world.CompleteAllJobs();
      return _buffer.IsBufferEmpty();
    }

    public void UpdateExits() {
      JobHandle systemDeps = GetSystemDependencies();

      int systemCount = _systems.Count;
      StateExits exits = new StateExits {
        system   = this,
        entities = _exits
      };
      
      for (int i = 0; i < systemCount; i++) {
        // A handler that asks for it gets all earlier work completed and starts from an empty
        // handle; otherwise each handler's job depends on the previous handler's.
        if (_systems[i].completeAllEnterExitDependencies) {
          systemDeps.Complete();
          systemDeps = new JobHandle();
        }

        systemDeps = _systems[i].OnExited(exits, systemDeps);
      }

      SetSystemDependencies(systemDeps);
    }

    public void UpdateEnters() {
      JobHandle systemDeps = GetSystemDependencies();

      int systemCount = _systems.Count;
      StateEnters enters = new StateEnters {
        system   = this,
        entities = _enters
      };
      
      for (int i = 0; i < systemCount; i++) {
        if (_systems[i].completeAllEnterExitDependencies) {
          systemDeps.Complete();
          systemDeps = new JobHandle();
        }

        systemDeps = _systems[i].OnEntered(enters, systemDeps);
      }
      
      SetSystemDependencies(systemDeps);
    }

    private int CompareSystemOrders(IAIEnterExitStateSystem system1, IAIEnterExitStateSystem system2) {
      // A system without the attribute counts as order 0, so order -1 runs before it and order 5
      // after it.
      AIEnterExitSystemOrderAttribute attr1 = (AIEnterExitSystemOrderAttribute) Attribute.GetCustomAttribute(system1.GetType(), typeof(AIEnterExitSystemOrderAttribute));
      AIEnterExitSystemOrderAttribute attr2 = (AIEnterExitSystemOrderAttribute) Attribute.GetCustomAttribute(system2.GetType(), typeof(AIEnterExitSystemOrderAttribute));

      int order1 = 0;
      int order2 = 0;
      if (attr1 != null) {
        order1 = attr1.order;
      }

      if (attr2 != null) {
        order2 = attr2.order;
      }

      return order1.CompareTo(order2);
    }

    #endregion
    #region structs

    [BurstCompile]
    private struct ProcessBufferedItemsJob : IJob {
      [ReadOnly] public NativeList<QueuedStateEnterExit> items;

      public NativeList<UnsafeNativeList<ECSEntity>> enters, exits;

      public void Execute() {
        int length = enters.Length;
        // Buckets are cleared first so that events from earlier updates are not handled again.
        for (int i = 0; i < length; i++) {
          enters[i].Clear();
        }

        length = exits.Length;
        for (int i = 0; i < length; i++) {
          exits[i].Clear();
        }

        length = items.Length;
        for (int i = 0; i < length; i++) {
          QueuedStateEnterExit item = items[i];

          // Component ids are stored one higher than their bucket position: component id 3 goes to
          // bucket 2.
          int id = item.state.compId.id - 1;
          // Changes other than Enter or Exit are skipped.
          switch (item.change) {
            case StateChange.Enter: enters[id].Add(item.entity); break;
            case StateChange.Exit:  exits[id].Add(item.entity);  break;
          }
        }
      }
    }

    #endregion
  }

  /// <summary>
  /// Producer handle for jobs; the index argument is passed straight through to the underlying
  /// queue.
  /// </summary>
  internal struct StateEnterExitBuffer : IECSBuffer {
    internal CommandBufferQueue<QueuedStateEnterExit> queue;

    internal StateEnterExitBuffer(CommandBufferQueue<QueuedStateEnterExit> queue) {
      this.queue = queue;
    }

    public void EnqueueStateEntered(ECSEntity entity, AIStateCompId stateCompId, int index) {
      QueuedStateEnterExit action = new QueuedStateEnterExit {
        change = StateChange.Enter,
        state  = stateCompId,
        entity = entity
      };

      queue.Enqueue(action, index);
    }

    public void EnqueueStateExited(ECSEntity entity, AIStateCompId stateCompId, int index) {
      QueuedStateEnterExit action = new QueuedStateEnterExit {
        change = StateChange.Exit,
        state  = stateCompId,
        entity = entity
      };

      queue.Enqueue(action, index);
    }

    /// <summary>
    /// The generic overloads take the component id from T instead of from the caller.
    /// </summary>
    public void EnqueueStateEntered<T>(ECSEntity entity, int index) where T : struct, IAIStateBase {
      QueuedStateEnterExit action = new QueuedStateEnterExit {
        change = StateChange.Enter,
        state  = new AIStateCompId(ECSComponentId.GetId<T>()),
        entity = entity
      };

      queue.Enqueue(action, index);
    }

    public void EnqueueStateExited<T>(ECSEntity entity, int index) where T : struct, IAIStateBase {
      QueuedStateEnterExit action = new QueuedStateEnterExit {
        change = StateChange.Exit,
        state  = new AIStateCompId(ECSComponentId.GetId<T>()),
        entity = entity
      };

      queue.Enqueue(action, index);
    }
  }
}
