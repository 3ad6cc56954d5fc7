/*
 * Schedules a job that puts every AI-controlled entity back to its starting machine and removes
 * all AI state components from it. The main thread collects the component ids of every type
 * implementing IAIStateBase and queries chunks with AIControllerComp. ResetAIJob then edits
 * entities through the world transaction, and the temporary id list and the query are released
 * after that job.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GGECS;
using GGECS.Systems;
using GGUtil;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace BRANETEC {
  internal class AIResetSystem : JobComponentSystem {
    #region funcs

    public JobHandle ScheduleReset(JobHandle handle) {
      List<Type>    types    = TypeManager.GetTypes();
      int           count    = types.Count;
      Type          baseType = typeof(IAIStateBase);

      // The list is disposed on the returned handle, so it outlives the scheduling method while
      // the job still reads it.
      NativeList<ECSComponentId> stateComps = new NativeList<ECSComponentId>(count, Allocator.Persistent);
      for (int i = 0; i < count; i++) {
        Type   type     = types[i];

        if (TypeUtil.Implements(type, baseType)) {
          var id = ECSComponentId.GetId(type);
          stateComps.Add(id);
        }
      }

      var aiControllerCompQuery = entityManager.CreateDefaultEntityQuery(
        CompType.ReadWrite<AIControllerComp>()
      );
      handle = aiControllerCompQuery.ScheduleRunQuery(out var chunks, handle);

      var resetJob = new ResetAIJob {
        transaction  = world.GetTransaction(out var transactionHandle),
        stateComps   = stateComps,
        chunks       = chunks,
        request      = GetChunkEntitiesRequest()
      };

      // The job must wait for both the query and any earlier transaction work, and it is
      // registered as a transaction dependency so that later transaction users wait for it.
      handle = JobHandle.CombineDependencies(handle, transactionHandle);
      handle = resetJob.Schedule(handle);
      world.AddTransactionDependency(handle);

      handle = stateComps.Dispose(handle);
      return entityManager.DestroyEntityQuery(aiControllerCompQuery, handle);
    }

    #endregion
    #region structs

    [BurstCompile]
    private struct ResetAIJob : IJob {
      public            NativeList<ArchetypeChunk> chunks;
      public            EntityManagerTransaction   transaction;
      [ReadOnly] public ChunkEntitiesRequest       request;

      [ReadOnly] public NativeList<ECSComponentId> stateComps;

      public void Execute() {
        NativeList<ECSEntity> entities = new NativeList<ECSEntity>(Allocator.Temp);

        int count = chunks.Length;
        for (int i = 0; i < count; i++) {
          entities.AddRange(chunks[i].GetEntities(request));
        }

        //Get controller comp
        count = entities.Length;
        for (int i = 0; i < count; i++) {
          ECSEntity         e = entities[i];
          AIControllerComp cont = transaction.GetComponent<AIControllerComp>(e);
          // Only the first machine is kept: the list is cleared and rebuilt from it as FSM or
          // utility, so nested machines pushed later are dropped.
          if (cont.HasStartingMachine()) {
            AIControlledMachine machine = cont.machines[0];
            cont.machines.Clear();

            if (machine.IsFSM()) {
              cont.SetStartingMachine(machine.GetFSMId());
            } else {
              cont.SetStartingMachine(machine.GetUtilityId());
            }
          }

          // The component is a copy, so it has to be written back. Controllers without a starting
          // machine are written back unchanged.
          transaction.SetComponent(e, cont);
        }

        //Remove every AI state comp
        for (int i = 0; i < count; i++) {
          for (int j = 0, countJ = stateComps.Length; j < countJ; j++) {
            ECSEntity        e    = entities[i];
            ECSComponentId id   = stateComps[j];
            // Only components the entity actually has are removed.
            if (transaction.HasComponent(e, id)) {
              transaction.RemoveComponent(e, id);
            }
          }
        }

        entities.Dispose();
      }
    }

    #endregion
  }
}
