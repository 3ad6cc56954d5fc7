/*
 * Registers AI machine definitions in persistent native hash maps and gives jobs read-only views
 * of them. AddFSM and AddUtilityMachine turn descriptor objects into FSMData or UtilityData and
 * pass every state through ProcessState, which fills one state map shared by all machines and
 * keyed by state id. AddOverride fills, per override id, a map from state id to a replacement
 * machine. Each public method completes all running jobs before touching the maps, because
 * GetStaticExternalData hands jobs these same maps through AIStateDatabase, and the maps and the
 * persistent memory in their values live from OnCreate until OnDestroy.
 */
using System;
using System.Diagnostics;
using GGECS;
using GGECS.Parameters;
using GGECS.Systems;
using GGECS.Unity;
using GGUtil.Containers;
using GGUtil.Misc;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace BRANETEC {
  /// <summary>
  /// Owns the definition maps on the main thread; jobs only see them through the AIStateDatabase
  /// built in GetStaticExternalData.
  /// </summary>
  internal class AIDatabaseSystem : JobStaticExternalDataSystem<AIStateDatabase> {
    #region vars

    private NativeHashMap<AIStateId, StateData>                                   _stateData;
    private NativeHashMap<FSMId,     FSMData>                                     _fsmData;
    private NativeHashMap<UtilityId, UtilityData>                                 _utilityData;
    /// <summary>
    /// Each value is a separately allocated inner map from state id to the machine that replaces
    /// that state's child machine for one override set.
    /// </summary>
    private NativeHashMap<AIOverrideId, UnsafeNativeHashMap<AIStateId, AIMachine>> _overrides;

    #endregion
    #region funcs

    protected override void OnCreate() {
      // 32 is only the starting capacity; all maps use Persistent memory because they live as long
      // as the system.
      _fsmData     = new NativeHashMap<FSMId, FSMData>(32, Allocator.Persistent);
      _utilityData = new NativeHashMap<UtilityId, UtilityData>(32, Allocator.Persistent);
      _stateData   = new NativeHashMap<AIStateId, StateData>(32, Allocator.Persistent);

      _overrides = new NativeHashMap<AIOverrideId, UnsafeNativeHashMap<AIStateId, AIMachine>>(32, Allocator.Persistent);
    }

    protected override void OnDestroy() {
      // State values hold persistent component data created in ProcessState, so each value is
      // disposed before the map that holds it.
      NativeArray<StateData> stateDataArray = _stateData.GetValueArray(Allocator.Temp);
      for (int i = 0; i < stateDataArray.Length; i++) {
        stateDataArray[i].Dispose();
      }

      stateDataArray.Dispose();
      _stateData.Dispose();
      _fsmData.Dispose();

      NativeArray<UtilityData> utilityDataArray = _utilityData.GetValueArray(Allocator.Temp);
      for (int i = 0; i < utilityDataArray.Length; i++) {
        utilityDataArray[i].Dispose();
      }

      utilityDataArray.Dispose();
      _utilityData.Dispose();

      // Inner override maps are allocated in AddOverride and have to be released one by one before
      // the outer map.
      NativeArray<UnsafeNativeHashMap<AIStateId, AIMachine>> overridesArray = _overrides.GetValueArray(Allocator.Temp);
      for (int i = 0; i < overridesArray.Length; i++) {
        overridesArray[i].Dispose();
      }

      overridesArray.Dispose();
      _overrides.Dispose();
    }

    public FSMId AddFSM(FSMDesc desc) {
      // Finishing all jobs first keeps a running job from reading a map while it is being written.
      world.CompleteAllJobs();
      // An id that is already registered is returned as is, so a second descriptor with the same
      // id is ignored completely.
      if (_fsmData.ContainsKey(desc.id)) {
        return desc.id;
      }

      FSMId   id   = desc.id;
      FSMData data = new FSMData();

      data.parameters = new MachineParameterTypes {
        types = new ValueTypeArray8<MachineParameterType>(desc.machineParameterTypes)
      };

      data.isCompletable = desc.hasExitState;

      for (int i = 0; i < desc.states.Count; i++) {
        StateDesc state = desc.states[i];
        AIStateId sid   = ProcessState(desc, state);

        // The state that matches desc.initState supplies startingState; if no state matches,
        // startingState keeps its default value.
        if (state == desc.initState) {
          data.startingState = sid;
        }
      }

      _fsmData[id] = data;

      return id;
    }

    /// <summary>
    /// Exit states become AIStateId.exit and store no data. Any other id that is already in
    /// _stateData is returned without being rebuilt, so when several machines share a state, the
    /// first machine that registered it decides its data.
    /// </summary>
    private AIStateId ProcessState(MachineDesc desc, StateDesc state) {
      AIStateId id;
      int completeMask = AIGlobal.STATE_COMPLETE;
      if (state.isExitState) {
        id = AIStateId.exit;
      } else {
        if (_stateData.ContainsKey(state.id)) {
          return state.id;
        }

        id = state.id;
        StateData stateData = new StateData();

        ValueTypeList4<MachineParameterSet> parameterSets = new ValueTypeList4<MachineParameterSet>();
        for (int i = 0; i < state.parameterSets.Count; i++) {
          parameterSets.Add(state.parameterSets[i].set);
        }

        stateData.parameterSets = parameterSets;

        ValueTypeList8<ComponentData> compData = new ValueTypeList8<ComponentData>();
        for (int i = 0; i < state.comps.Count; i++) {
          AIStateCompWrapper comp = state.comps[i];

          if (comp.isCompletable) {
            // Bit i toggles for the completable component at list index i. For example,
            // completable components at indexes 0 and 2 flip bits 0 and 2 (XOR with 1 and 4) of
            // the global starting value.
            completeMask ^= 1 << i;
          }

          // Components get the state id and their index, which matches their bit in the complete
          // mask. Their persistent memory is freed through StateData.Dispose.
          compData.Add(comp.CreateStateCompData(id, i, Allocator.Persistent));
        }

        stateData.comps = new StateComps {
          startingCompleteMask = completeMask,
          comps                = compData
        };

        // The child is recorded as an FSM id and a utility id pair; HasChildMachine later tests it
        // with IsValidMachine.
        if (state.hasChild) {
          stateData.childMachine = new AIMachine {
            fsmId     = state.childFSMId,
            utilityId = state.childUtilityId
          };

          ValueTypeList4<MachineParameterSet> childParameterSets = new ValueTypeList4<MachineParameterSet>();
          for (int i = 0; i < state.childParameterSets.Count; i++) {
            childParameterSets.Add(state.childParameterSets[i].set);
          }

          stateData.childMachineParameterSets = childParameterSets;
        }

        // Only FSM descriptors produce transitions; states first registered from a utility
        // descriptor get a sticky score instead and no transitions.
        FSMDesc fsmDesc = desc as FSMDesc;
        if (fsmDesc != null) {
          ValueTypeList8<FSMTransition> transitions = new ValueTypeList8<FSMTransition>();
          for (int i = 0; i < state.transitions.Count; i++) {
            FSMDescTransition descTransition = state.transitions[i];

            FSMTransition transition = new FSMTransition();
            // Transitions into an exit state always target AIStateId.exit, whatever id the target
            // descriptor carries.
            if (descTransition.toState.isExitState) {
              transition.toState = AIStateId.exit;
            } else {
              transition.toState = descTransition.toState.id;
            }

            for (int j = 0; j < descTransition.conditions.Count; j++) {
              // The FSM's parameter type table is passed along so conditions on machine parameters
              // can look up their type by index.
              transition.conditions.Add(GetCondition(descTransition.conditions[j], fsmDesc.machineParameterTypes));
            }

            transitions.Add(transition);
          }

          stateData.fsmTransitions = transitions;
        } else {
          stateData.stickyScore = state.stickyScore;
        }

        _stateData[id] = stateData;
      }

      return id;
    }

    public UtilityId AddUtilityMachine(UtilityDesc desc) {
      world.CompleteAllJobs();
      if (_utilityData.ContainsKey(desc.id)) {
        return desc.id;
      }

      var utilityData = new UtilityData {
        parameters = new MachineParameterTypes {
          types = new ValueTypeArray8<MachineParameterType>(desc.machineParameterTypes)
        },
        isCompletable = desc.hasExitState
      };

      for (int i = 0; i < desc.states.Count; i++) {
        StateDesc state = desc.states[i];
        // The resolved id, which is AIStateId.exit for exit states, is written back into
        // desc.states.
        state.id        = ProcessState(desc, state);
        desc.states[i]  = state;
      }

      UtilityId id = desc.id;

      //decider
      var decider = new UtilityDecider();
      // The decider tree is built recursively, starting from the descriptor's initial decider.
      AddUtilityDecider(desc.initDecider, ref decider);
      utilityData.machine = new UtilityMachine {
        startingDecider = decider
      };

      _utilityData[id] = utilityData;

      return id;
    }

    private void AddUtilityDecider(UtilityDescDecider desc, ref UtilityDecider decider) {
      // A missing default state is stored as AIStateId.invalid.
      if (desc.defaultState == null) {
        decider.defaultState = AIStateId.invalid;
      } else {
        decider.defaultState = desc.defaultState.id;
      }

      // The evaluator and consideration arrays are Persistent and are later released through
      // UtilityData.Dispose.
      decider.evaluators = new UnsafeNativeArray<UtilityEvaluator>(desc.evaluators.Count, Allocator.Persistent);
      for (int i = 0; i < desc.evaluators.Count; i++) {
        UtilityDescEvaluator eval  = desc.evaluators[i];
        UtilityEvaluator    evaluator = new UtilityEvaluator();

        evaluator.weight         = eval.weight;
        evaluator.considerations = new UnsafeNativeArray<UtilityConsideration>(eval.considerations.Count, Allocator.Persistent);
        for (int j = 0; j < evaluator.considerations.Length; j++) {
          UtilityConsideration consideration = eval.considerations[j].CreateConsideration();
          evaluator.considerations[j] = consideration;
        }

        // A sub-decider takes priority when an evaluator has both results. An evaluator with
        // neither throws, which ends building the whole machine.
        if (eval.decider != null) {
          evaluator.result = EvaluatorResult.Decider;

          var subDecider = new UtilityDecider();
          AddUtilityDecider(eval.decider, ref subDecider);
          evaluator.decider = subDecider;
        } else if (eval.stateResult != null) {
          evaluator.result      = EvaluatorResult.State;
          evaluator.stateResult = eval.stateResult.id;
        } else {
          throw new InvalidOperationException("No valid result for evaluator!");
        }

        decider.evaluators[i] = evaluator;
      }
    }

    /// <summary>
    /// Packs every condition value into one int. Floats keep their bit pattern through math.asint
    /// and are not converted, so 1.0f is stored as 1065353216.
    /// </summary>
    private FSMCondition GetCondition(FSMDescCondition desc, MachineParameterType[] machineParameterTypes) {
      FSMCondition condition = new FSMCondition();
      condition.conditionType = desc.conditionType;

      if (condition.conditionType == FSMConditionType.Duration) {
        condition.value = math.asint(desc.floatValue);
      } else if (condition.conditionType == FSMConditionType.Variant) {
        condition.value = desc.intValue;
      } else if (condition.conditionType == FSMConditionType.Parameter) {
        condition.compareType = desc.compareType;
        
        AIParameterType     paramType;
        ECSParameterValueType valueType;
        if (desc.parameterDesc.isDatabaseParameter) {
          // Database parameters are resolved by name, and an unknown name throws
          // InvalidHandleException.
          if (ECSParameterIdDatabase.TryGetParameterId(desc.parameterDesc.parameterName, out ECSParameterId parameterId)) {
            condition.aiParamId              = AIParameterId.CreateDatabaseAIParameterId(parameterId);
            condition.compoundSecondaryId    = desc.compoundSecondaryId;
            condition.paramKeyType           = GetParameterKeyType(desc.parameterDesc);

            paramType                       = AIParameterType.Parameter;
            valueType                       = ECSParameterIdDatabase.GetParameterValueType(desc.parameterDesc.parameterName);
          } else {
            throw new InvalidHandleException($"Invalid parameter name {desc.parameterDesc.parameterName}");
          }
        } else {
          // Machine parameters are addressed by their index into the machine's parameter type
          // array, cast to ushort.
          condition.aiParamId              = AIParameterId.CreateMachineAIParameterId((ushort) desc.parameterDesc.machineIndex);
          paramType                       = machineParameterTypes[desc.parameterDesc.machineIndex].aiParameterType;
          valueType                       = machineParameterTypes[desc.parameterDesc.machineIndex].parameterValueType;
        }

        // Frame parameters are always compared as float bits, whatever their value type.
        if (paramType == AIParameterType.Frame) {
          condition.value = math.asint(desc.floatValue);
        } else {
          switch (valueType) {
            case ECSParameterValueType.Int:
              condition.value       = desc.intValue;
              break;
            case ECSParameterValueType.BitArray:
              condition.value       = desc.intValue;
              break;
            case ECSParameterValueType.Bool:
              // Booleans become 1 or 0.
              condition.value       = desc.boolValue ? 1 : 0;
              break;
            default:
              //float and structured types
              condition.value       = math.asint(desc.floatValue);
              break;
          }
        }
      }

      return condition;
    }

    /// <summary>
    /// An explicit key type on the descriptor wins; otherwise the database's key type is used for
    /// known database parameters, and None in every other case.
    /// </summary>
    private ECSParameterKeyType GetParameterKeyType(ParameterDesc parameterDesc) {
      if (parameterDesc.parameterKeyType != ECSParameterKeyType.None) {
        return parameterDesc.parameterKeyType;
      }

      if (parameterDesc.isDatabaseParameter && ECSParameterIdDatabase.DoesParameterExist(parameterDesc.parameterName)) {
        return ECSParameterIdDatabase.GetParameterKeyType(parameterDesc.parameterName);
      }

      return ECSParameterKeyType.None;
    }

    /// <summary>
    /// Unlike the other Add methods, this merges into an existing override set and replaces entries
    /// for repeated state ids.
    /// </summary>
    public AIOverrideId AddOverride(OverrideDesc desc) {
      world.CompleteAllJobs();
      // The inner map is created with room for 8 entries the first time an override id is seen.
      if (!_overrides.TryGetValue(desc.id, out var dict)) {
        dict                    = new UnsafeNativeHashMap<AIStateId, AIMachine>(8, Allocator.Persistent);
        _overrides[desc.id] = dict;
      }

      int count = desc.entries.Count;
      for (int i = 0; i < count; i++) {
        OverrideEntry entry = desc.entries[i];
        dict[entry.stateId] = new AIMachine {
          fsmId     = entry.fsmId,
          utilityId = entry.utilityId
        };
      }

      return desc.id;
    }

    /// <summary>
    /// Indexes the map directly, so an unknown id fails in the map's indexer instead of returning a
    /// default state.
    /// </summary>
    public AIStateId GetInitialState(FSMId id) {
      world.CompleteAllJobs();
      return _fsmData[id].startingState;
    }

    public bool HasChildMachine(AIStateId id) {
      world.CompleteAllJobs();
      StateData data = _stateData[id];
      return data.childMachine.IsValidMachine();
    }

    /// <summary>
    /// Copies the map handles, not their contents, so jobs read the same data the Add methods
    /// write.
    /// </summary>
    protected override AIStateDatabase GetStaticExternalData() {
      return new AIStateDatabase {
        fsmData     = _fsmData,
        utilityData = _utilityData,
        stateData   = _stateData,

        overrides = _overrides
      };
    }
    
    /// <summary>
    /// Calls are compiled out unless the safety symbol is defined.
    /// </summary>
    [Conditional("ENABLE_GG_SAFETY_CHKS")]
    private void VerifyFSMId(FSMId id) {
      if (!_fsmData.ContainsKey(id)) {
        throw new ArgumentOutOfRangeException();
      }
    }
    
    [Conditional("ENABLE_GG_SAFETY_CHKS")]
    private void VerifyStateId(AIStateId id) {
      if (!_stateData.ContainsKey(id)) {
        throw new ArgumentOutOfRangeException();
      }
    }

    #endregion
  }

  /// <summary>
  /// Job-side read-only view. The ReadOnly fields let the job safety system allow several jobs to
  /// read at once.
  /// </summary>
  internal struct AIStateDatabase : IECSStaticExternalData {
    [ReadOnly] internal NativeHashMap<AIStateId, StateData>  stateData;
    [ReadOnly] internal NativeHashMap<FSMId, FSMData>        fsmData;
    [ReadOnly] internal NativeHashMap<UtilityId, UtilityData> utilityData;

    [ReadOnly] internal NativeHashMap<AIOverrideId, UnsafeNativeHashMap<AIStateId, AIMachine>> overrides;

    #region api

    public bool TryGetStateData(AIStateId id, out StateData data) {
      return stateData.TryGetValue(id, out data);
    }

    public bool TryGetFSMData(FSMId id, out FSMData data) {
      return fsmData.TryGetValue(id, out data);
    }

    public bool TryGetUtilityData(UtilityId id, out UtilityData data) {
      return utilityData.TryGetValue(id, out data);
    }

    /// <summary>
    /// Two-level lookup: first the override set, then the state inside it. A miss at either level
    /// gives a default machine and false.
    /// </summary>
    public bool TryGetOverrides(AIOverrideId overrideId, AIStateId stateId, out AIMachine machine) {
      if (overrides.TryGetValue(overrideId, out var dict)) {
        if (dict.TryGetValue(stateId, out machine)) {
          return true;
        }
      }

      //Nothing found
      machine = default;
      return false;
    }

    #endregion
  }

  /// <summary>
  /// Built once per state id by ProcessState. Of its fields, only comps is disposed here.
  /// </summary>
  internal struct StateData : IDisposable {
    #region vars

    public StateComps                                 comps;
    public ValueTypeList4<MachineParameterSet>        parameterSets;
    public AIMachine                                  childMachine;
    public ValueTypeList4<MachineParameterSet>        childMachineParameterSets;
    public ValueTypeList8<FSMTransition>              fsmTransitions;

    /// <summary>
    /// Set only for states first registered from a utility descriptor.
    /// </summary>
    public float stickyScore;

    #endregion
    #region funcs

    public void Dispose() {
      comps.Dispose();
    }

    #endregion
  }

  internal struct UtilityData : IDisposable {
    #region vars

    public UtilityMachine           machine;
    public MachineParameterTypes    parameters;
    public bool isCompletable;

    #endregion
    #region funcs

    /// <summary>
    /// The machine holds the decider tree whose arrays AddUtilityDecider allocated as Persistent.
    /// </summary>
    public void Dispose() {
      machine.Dispose();
    }

    #endregion
  }
}
