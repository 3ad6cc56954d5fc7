/*
 * Advances the stack of nested AI state machines on each entity matched by the transition query,
 * once per update. OnUpdate packs the databases, command buffers, the AI clock and a per-update
 * seed into ProcessTransitionJob. That job walks each entity's machines from the top down: an FSM
 * picks its first passing transition and a utility machine picks its own state. Transition then
 * queues component removals and additions, applies entry parameter sets, and may append a child
 * machine that is processed later in the same pass. The seed and AITimeSystem's frame counter are
 * serialized, so a restored world continues the same sequence.
 */
namespace BRANETEC
{
    using System;
    using GGECS;
    using GGECS.Parameters;
    using GGECS.Systems;
    using GGUtil.Math;
    using GGUtil.Misc;
    using GGUtil.Serialization;
    using global::Unity.Burst;
    using global::Unity.Collections;
    using global::Unity.Collections.LowLevel.Unsafe;
    using global::Unity.Jobs;
    using global::Unity.Mathematics;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Goes through and transitions states for AI when needed
    /// </summary>
    internal class AIStateTransitionSystem : JobComponentSystem, IAISystem
    {
        /// <summary>
        /// Chosen once in OnCreate; the job in OnUpdate runs over exactly the entities it matches.
        /// </summary>
        private EntityQueryBase _transitionQuery;
        /// <summary>
        /// Cached in OnStart and read in every OnUpdate for the fixed delta time and the current AI
        /// frame.
        /// </summary>
        private AITimeSystem _timeSystem;
        private NativeHashMap<ECSEntity, ValueTypeList4<UtilityTransitionResult>> _utilityResults;

        /// <summary>
        ///     Used to determine the simulation active chunks and entities
        /// </summary>
        private CreateEntityQueryDelegate _createSimActiveEntityQuery;

        /// <summary>
        /// Builds the transition query and declares which components, external data and buffers the
        /// job touches.
        /// </summary>
        protected override void OnCreate()
        {
            // The delegate is only consulted here, so SetCreateSimActiveEntityQueryDelegate has to
            // be called before OnCreate runs for it to have any effect.
            if (_createSimActiveEntityQuery == null)
            {
                _transitionQuery = CreateDefaultEntityQuery(CompType.ReadWrite<AIControllerComp>());
            }
            else
            {
                _transitionQuery = _createSimActiveEntityQuery();

                var desc = new EntityQueryDesc(CompType.ReadWrite<AIControllerComp>());
                RegisterEntityQuery(_transitionQuery, desc, 1);
            }

            // Variant data is only read, while the additional machine parameters are resized and
            // written back per entity by the job.
            AddUsesComponents(CompType.ReadOnly<AIVariantSharedComp>(), CompType.ReadWrite<AIAdditionalMachineParametersComp>());
            UsesExternalData<ParameterDatabase>(true);
            UsesExternalData<AIStateDatabase>(true);
            // Both buffers are filled by the job: one with component adds and removes, the other
            // with state entered and exited events.
            UsesBuffer<EntityCommandBuffer>();
            UsesBuffer<StateEnterExitBuffer>();
        }

        protected override void OnStart()
        {
            // OnUpdate dereferences this, so OnStart must have run before the first update.
            _timeSystem = world.GetSystem<AITimeSystem>();
        }

        protected override void OnDestroy()
        {
        }

        public const string VARIANT_ID_CATEGORY = "variantId";
        /// <summary>
        /// Starts at 1, goes up by one on every update and is serialized, so utility randomness
        /// differs per update yet replays identically after a load.
        /// </summary>
        private uint _seed = 1;

        /// <summary>
        /// Snapshots everything the job needs into a struct, so the job works on this update's
        /// seed, frame and world version even while later updates are being prepared.
        /// </summary>
        protected override JobHandle OnUpdate(JobHandle handle)
        {
            var job = new ProcessTransitionJob
            {
                parameterDatabase = GetExternalData<ParameterDatabase>(true),
                aiStateDatabase = GetExternalData<AIStateDatabase>(true),
                entityBuffer = GetBuffer<EntityCommandBuffer>(),
                enterExitBuffer = GetBuffer<StateEnterExitBuffer>(),
                fromAiVariantComp = GetComponentFromEntity<AIVariantSharedComp>(true),
                fromAiAdditionalMachineParametersComp = GetComponentFromEntity<AIAdditionalMachineParametersComp>(),
                seed = _seed++, //We always want to increment our seed even if we don't use it, so we make sure its done
                deltaTime = _timeSystem.deltaTime,
                aiFrame = _timeSystem.frame,
                worldVersion = entityManager.worldVersion
            };

            // The job runs once per entity in _transitionQuery, after the incoming dependency
            // completes.
            return job.Schedule(_transitionQuery, handle);
        }

        /// <summary>
        /// Replaces the default AIControllerComp query; see the ordering note in OnCreate.
        /// </summary>
        public void SetCreateSimActiveEntityQueryDelegate(CreateEntityQueryDelegate createEntityQuery)
        {
            _createSimActiveEntityQuery = createEntityQuery;
        }

        /// <summary>
        /// Always throws InvalidOperationException here, so callers cannot obtain utility results
        /// through this method.
        /// </summary>
        public bool TryGetUtilityResults(ECSEntity entity, out ValueTypeList4<UtilityTransitionResult> results)
        {
            throw new InvalidOperationException("Can only get results in the editor!");
        }

        /// <summary>
        /// Only the seed is persisted; OnDeserialize reads back exactly this one uint in the same
        /// order.
        /// </summary>
        protected override void OnSerialize<T>(T writer)
        {
            writer.WriteValue(_seed);
        }

        protected override void OnDeserialize<T>(T reader)
        {
            _seed = reader.ReadValue<uint>();
        }

        /// <summary>
        /// Burst-compiled per-entity job that advances every machine on one AIControllerComp and
        /// records the resulting structural changes in buffers.
        /// </summary>
        [BurstCompile]
        private unsafe struct ProcessTransitionJob : IJobForEach1<AIControllerComp>
        {
            public ParameterDatabase parameterDatabase;
            public AIStateDatabase aiStateDatabase;
            public EntityCommandBuffer entityBuffer;
            public StateEnterExitBuffer enterExitBuffer;
            [ReadOnly] public ComponentFromEntity<AIVariantSharedComp> fromAiVariantComp;
            /// <summary>
            /// The parallel restriction is lifted so the job may write this component; Execute only
            /// touches the entity it was given.
            /// </summary>
            [NativeDisableParallelForRestriction] public ComponentFromEntity<AIAdditionalMachineParametersComp> fromAiAdditionalMachineParametersComp;
            public uint seed;
            public float deltaTime;
            public uint worldVersion;
            public int aiFrame;

            /// <summary>
            /// Keeps the additional parameter list the same length as the machine list, then
            /// handles machines in index order, parent before child. Each machine's parameters are
            /// merged, a next state is chosen, Transition runs if needed, and the parameters are
            /// written back. The updated additional parameters are stored once at the end.
            /// </summary>
            public void Execute(ECSEntity entity, int index, ref AIControllerComp controller)
            {
                var hasAdditionalMachineParameters = fromAiAdditionalMachineParametersComp.TryGetComponent(entity, out var additionalMachineParameters);

                if (hasAdditionalMachineParameters)
                {
                    // Drops surplus entries from the end, e.g. 3 entries with 2 machines removes
                    // index 2.
                    while (additionalMachineParameters.parameters.Count > controller.machines.Count)
                    {
                        additionalMachineParameters.parameters.RemoveAt(additionalMachineParameters.parameters.Count - 1);
                    }

                    // Pads with defaults, e.g. 1 entry with 3 machines appends two default entries
                    // at indices 1 and 2.
                    while (additionalMachineParameters.parameters.Count < controller.machines.Count)
                    {
                        additionalMachineParameters.parameters.Add(default);
                    }
                }
                
                //Loop through all of our machines, starting with the top most machine
                //This allows us to check the inputs of our parent machines to our children machines
                var parentStateData = new StateData();
                // The bound is re-read every iteration because Transition can close trailing
                // machines and append a child at i + 1, which is then handled in this same pass.
                for (int i = 0; i < controller.machines.Count; i++)
                {
                    var curUtilityTransitionResult = new UtilityTransitionResult();

                    // A child appended during this pass lies beyond the resized list, so it gets
                    // default additional parameters and nothing is written back for it.
                    var addMachineParaExists = hasAdditionalMachineParameters && i < additionalMachineParameters.parameters.Count;
                    var addMachineParaNew = addMachineParaExists ? additionalMachineParameters.parameters[i] : default;
                    
                    //The parameters on our machine
                    var machine = controller.machines[i];
                    // Added before any check, so transitions and utility scoring see a duration
                    // that includes this tick; Transition resets it to 0.
                    machine.durationRunning += deltaTime;

                    //Get the current known parameters
                    var machineParameters = new MachineParameters();
                    machineParameters.CombineParameters(machine, addMachineParaNew);

                    //Data for the current state
                    var nextState = AIStateId.invalid;
                    var stateData = new StateData();
                    // Enter and exit pseudo-states have no database entry and keep a default
                    // StateData; any other state must exist or the job throws.
                    if (!machine.stateId.isExitState && !machine.stateId.isEnterState)
                    {
                        if (!aiStateDatabase.TryGetStateData(machine.stateId, out stateData))
                        {
                            throw new InvalidOperationException($"ID not in AI database!");
                        }
                    }

                    // Runs before evaluation so the machine's transitions can react to a child
                    // that finished in an earlier pass.
                    CheckChildMachineForCompletion(ref machine, ref controller, i);

                    //We don't need to handle exit states
                    if (!machine.stateId.isExitState)
                    {
                        //Get our variant if we have one
                        var aiVariantComp = default(AIVariantSharedComp);
                        // Entities without a variant component use a default AIVariantSharedComp.
                        fromAiVariantComp.TryGetComponent(entity, out aiVariantComp);

                        if (machine.IsFSM())
                        {
                            //Get our fsm data
                            var fsmId = machine.GetFSMId();
                            // Takes the FSM branch; a missing FSM id throws just as a missing
                            // state id does.
                            if (aiStateDatabase.TryGetFSMData(fsmId, out var fsmData))
                            {
                                //Copy over the types from database
                                machineParameters.types = fsmData.parameters;

                                //If we are in the enter state, we need to set our defaults
                                if (machine.stateId.isEnterState)
                                {
                                    // An enter state only happens on the first tick of a machine,
                                    // so defaults are applied before any parameter is read.
                                    machineParameters.SetDefaultParameters();
                                    //Set any other parameters that come from our parent
                                    if (i > 0)
                                    {
                                        // Machine 0 has no parent; for deeper machines,
                                        // parentStateData holds the state the parent ended this
                                        // iteration in, including a transition it just made.
                                        SetParentSetParameters(entity, ref machineParameters, parentStateData);
                                    }
                                }

                                // Returns the FSM's starting state from enter, otherwise the
                                // target of the first passing transition or the current state.
                                nextState = HandleFSM(fsmData, machine, machineParameters, stateData, entity, aiVariantComp);
                            }
                            else
                            {
                                throw new InvalidOperationException($"ID not in AI database!");
                            }
                        }
                        else
                        {
                            var utilityId = machine.GetUtilityId();
                            // Utility branch, mirroring the FSM branch: copy parameter types,
                            // apply defaults and parent sets on enter, then let the utility
                            // machine choose.
                            if (aiStateDatabase.TryGetUtilityData(utilityId, out var utilityData))
                            {
                                //Copy over the types from database
                                machineParameters.types = utilityData.parameters;

                                //If we are in the enter state, we need to set our defaults
                                if (machine.stateId.isEnterState)
                                {
                                    machineParameters.SetDefaultParameters();

                                    //Set any other parameters that come from our parent
                                    if (i > 0)
                                    {
                                        SetParentSetParameters(entity, ref machineParameters, parentStateData);
                                    }
                                }

                                // The result struct is filled by the utility machine but not used
                                // further in this method.
                                nextState = HandleUtility(utilityData, machine, machineParameters, stateData, entity, aiVariantComp, ref curUtilityTransitionResult);
                            }
                            else
                            {
                                throw new InvalidOperationException($"ID not in AI database!");
                            }
                        }
                    }

                    //We got a valid state, do the transition
                    if (nextState.isValid)
                    {
                        // A state counts as completable if its child machine or its own components
                        // say so.
                        var completable = machine.childCompletable || stateData.comps.isCompletable;

                        //Only transition if we are actually moving to a new state
                        if (!nextState.Equals(machine.stateId) || (machine.isComplete && completable))
                        {
                            var nextStateData = new StateData();
                            // Re-entering the same completed state reuses its data, so its
                            // components are removed and added again and its duration is reset.
                            if (nextState.Equals(machine.stateId))
                            {
                                nextStateData = stateData;
                            }
                            else if (!nextState.isExitState && !aiStateDatabase.TryGetStateData(nextState, out nextStateData))
                            {
                                throw new InvalidOperationException($"ID not in AI database!");
                            }

                            // The current stateId is passed as from before Transition overwrites
                            // machine.stateId with nextState.
                            Transition(entity, ref machine, ref machineParameters, machine.stateId, stateData, nextState, nextStateData, ref controller, i, index);

                            // Updated so parentStateData for the next machine reflects the state
                            // this machine moved into.
                            stateData = nextStateData;
                        }
                    }

                    //Write back the parameters, might need to check it things changed first, but not for now
                    machineParameters.WriteBackParameters(ref machine, ref addMachineParaNew);
                    
                    //Apply the machine changes back to our component
                    controller.machines[i] = machine;

                    // Only indices that existed after the resize have a slot to write back to.
                    if (addMachineParaExists)
                    {
                        additionalMachineParameters.parameters[i] = addMachineParaNew;
                    }

                    // The next machine, if any, is the child of this one and reads its parameter
                    // sets from here.
                    parentStateData = stateData;
                }

                // Written with the world version so change tracking sees this update.
                if (hasAdditionalMachineParameters)
                {
                    //Save out potential changes
                    fromAiAdditionalMachineParametersComp.SetComponent(entity, additionalMachineParameters, worldVersion);
                }
            }

            /// <summary>
            /// Applies the parent state's childMachineParameterSets to a child entering its first
            /// state. Frame-typed parameters take the AI frame, and Random sets take a float or int
            /// drawn from the frame and the entity seed. Increment adds the stored step to the
            /// current value, e.g. current 5 and step 2 give 7. Anything else is copied as
            /// configured.
            /// </summary>
            private void SetParentSetParameters(ECSEntity entity, ref MachineParameters machineParameters, StateData parentStateData)
            {
                var setPara = parentStateData.childMachineParameterSets;

                for (int j = 0, setParaCount = setPara.Count; j < setParaCount; j++)
                {
                    var paramSet = setPara[j];
                    var parameter = paramSet.parameter;

                    // paramSet.index addresses both the type table and the parameter slots, so it
                    // must be within the child machine's parameter count.
                    var type = machineParameters.types.types[paramSet.index];

                    // Checked first, so a Frame-typed parameter gets the frame even when a Random
                    // or Increment set is configured on it.
                    if (type.aiParameterType == AIParameterType.Frame)
                    {
                        parameter.SetInt(aiFrame);
                    }
                    else if (type.parameterValueType == ECSParameterValueType.Float && paramSet.specialSet == SpecialParameterSet.Random)
                    {
                        // Seeded from aiFrame and the entity seed rather than the job seed.
                        var random = MathUtil.GetRandom(aiFrame, entityBuffer.GetEntitySeed(entity));
                        parameter.SetFloat(random.NextFloat());
                    }
                    else if (type.parameterValueType == ECSParameterValueType.Int && paramSet.specialSet == SpecialParameterSet.Random)
                    {
                        parameter.SetInt(MathUtil.GetRandom(aiFrame, entityBuffer.GetEntitySeed(entity)).NextInt());
                    }
                    else if (type.parameterValueType == ECSParameterValueType.Int && paramSet.specialSet == SpecialParameterSet.Increment)
                    {
                        //Get the amount to increment by
                        var step = parameter.AsInt();
                        //Get the existing int
                        var value = machineParameters.GetParameter(paramSet.index).AsInt();
                        //Increment
                        parameter.SetInt(value + step);
                    }

                    //Set parameter
                    machineParameters.SetParameter(paramSet.index, parameter);
                }
            }

            /// <summary>
            /// Chooses the next FSM state without changing anything; the caller decides whether the
            /// result is a real transition.
            /// </summary>
            private AIStateId HandleFSM(FSMData data, AIControlledMachine machine, MachineParameters machineParameters, StateData stateData, ECSEntity entity, AIVariantSharedComp variantComp)
            {
                //If we are entering, we start at the starting state
                if (machine.stateId.isEnterState)
                {
                    return data.startingState;
                }

                //We are an active state, so we need to do a check to see if we should transition
                var stateTransitions = stateData.fsmTransitions;
                // Transitions are tried in list order and the first that passes wins, so order in
                // the state data encodes priority.
                for (int j = 0, transitionCount = stateTransitions.Count; j < transitionCount; j++)
                {
                    var transition = stateTransitions[j];
                    if (transition.Passes(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, machine.durationRunning, machine.isComplete))
                    {
                        return transition.toState;
                    }
                }

                // Returning the current id means no transition, unless the state is complete and
                // completable.
                return machine.stateId;
            }

            /// <summary>
            /// Delegates the choice to the utility machine, feeding it a seed that differs per
            /// update and per entity.
            /// </summary>
            private AIStateId HandleUtility(UtilityData data, AIControlledMachine machine, MachineParameters machineParameters, StateData curStateData, ECSEntity entity, AIVariantSharedComp variantComp, ref UtilityTransitionResult results)
            {
                var utilityMachine = data.machine;
                var curStateId = machine.stateId;
                // The job seed changes every update, so repeated evaluations in different updates
                // draw different random values.
                var randomSeed = MathUtil.GetRandomSeed((int) seed, entityBuffer.GetEntitySeed(entity));
                // A completed machine gets a sticky score of 0, so the current state holds no
                // bonus over the alternatives.
                return utilityMachine.GetState(entity, parameterDatabase, machineParameters, variantComp, aiFrame, deltaTime, randomSeed, curStateId, machine.durationRunning, machine.isComplete, machine.isComplete ? 0f : curStateData.stickyScore, ref results);
            }

            /// <summary>
            /// Sets childComplete on the machine when the machine directly after it reports
            /// isControllerComplete; the flag is cleared again in Transition.
            /// </summary>
            private void CheckChildMachineForCompletion(ref AIControlledMachine machine, ref AIControllerComp controller, int controllerIndex)
            {
                //Check for the next machine and see if it's complete
                if (controllerIndex + 1 < controller.machines.Count)
                {
                    // Index controllerIndex + 1 holds this machine's child, because children are
                    // always appended right after their parent.
                    var nextMachine = controller.machines[controllerIndex + 1];

                    //If we have a child machine and it's complete, let's signal that to our current running machine if it can handle it
                    if (nextMachine.isControllerComplete)
                    {
                        //Signal that the child machine is complete
                        machine.childComplete = true;

                        controller.machines[controllerIndex + 1] = nextMachine;
                    }
                }
            }

            /// <summary>
            /// Performs one state change for the machine at controllerIndex. First every deeper
            /// machine is closed, then the old state's components are removed and the new state's
            /// are added. The new state's parameter sets are applied, the machine is reset, and any
            /// child machine is appended. All structural changes are queued in buffers, not applied
            /// immediately.
            /// </summary>
            private void Transition(ECSEntity entity, ref AIControlledMachine machine, ref MachineParameters machineParameters, AIStateId from, StateData fromData, AIStateId to, StateData toData, ref AIControllerComp controller, int controllerIndex, int index)
            {
                //Clean up any existing machines
                CloseFollowingMachines(entity, ref controller, controllerIndex + 1, index);

                //If we aren't entering, remove our existing components
                if (!from.isEnterState && from.isValid)
                {
                    // Enter pseudo-states own no components, so nothing is removed when leaving
                    // one.
                    var fromComps = fromData.comps.comps;
                    for (int i = 0, compCount = fromComps.Count; i < compCount; i++)
                    {
                        var comp = fromComps[i];

                        //Remove our old state comps
                        entityBuffer.EnqueueRemoveComponent(entity, comp.id, index);
                        enterExitBuffer.EnqueueStateExited(entity, new AIStateCompId(comp.id), index);
                    }
                }

                //Transition components
                if (!to.isExitState && to.isValid)
                {
                    //Add our new state comps
                    var toComps = toData.comps.comps;
                    // Each added component is paired with a state-entered event under the same
                    // component id.
                    for (int i = 0, compCount = toComps.Count; i < compCount; i++)
                    {
                        var comp = toComps[i];
                        entityBuffer.EnqueueAddComponent(entity, comp.data, comp.id, index);
                        enterExitBuffer.EnqueueStateEntered(entity, new AIStateCompId(comp.id), index);
                    }

                    //Handle any special parameter sets for when we transition into the state (before we evaluate transitions out of it)
                    var setPara = toData.parameterSets;
                    // Uses the same rules as SetParentSetParameters, but with the entered state's
                    // own sets, applied before the state's transitions are next evaluated.
                    for (int i = 0, setParaCount = setPara.Count; i < setParaCount; i++)
                    {
                        var paramSet = setPara[i];
                        var parameter = paramSet.parameter;
                        var type = machineParameters.types.types[paramSet.index];

                        if (type.aiParameterType == AIParameterType.Frame)
                        {
                            parameter.SetInt(aiFrame);
                        }
                        else if (type.parameterValueType == ECSParameterValueType.Float && paramSet.specialSet == SpecialParameterSet.Random)
                        {
                            var random = MathUtil.GetRandom(aiFrame, entityBuffer.GetEntitySeed(entity));
                            parameter.SetFloat(random.NextFloat());
                        }
                        else if (type.parameterValueType == ECSParameterValueType.Int && paramSet.specialSet == SpecialParameterSet.Random)
                        {
                            parameter.SetInt(MathUtil.GetRandom(aiFrame, entityBuffer.GetEntitySeed(entity)).NextInt());
                        }
                        else if (type.parameterValueType == ECSParameterValueType.Int && paramSet.specialSet == SpecialParameterSet.Increment)
                        {
                            //Get the amount to increment by
                            var step = parameter.AsInt();
                            //Get the existing int
                            var value = machineParameters.GetParameter(paramSet.index).AsInt();
                            //Increment
                            parameter.SetInt(value + step);
                        }

                        //Set parameter
                        machineParameters.SetParameter(paramSet.index, parameter);
                    }
                }

                //Set the new state id
                machine.stateId = to;
                // Duration and the child flags belong to the old state; AddChildMachine sets
                // childCompletable again if a child is created.
                machine.durationRunning = 0;
                machine.childComplete = false;
                machine.childCompletable = false;
                
                // Only setting this if we aren't transitioning to an exit state.
                if (!to.isExitState)
                {
                    // An exit target keeps its previous mask because toData is default for exit
                    // states.
                    machine.stateCompleteMask = toData.comps.startingCompleteMask;
                }

                //Make sure we are actually transitioning into a valid state
                CheckLogInvalidTransition(to);

                // Must run after machine.stateId is set, because the override lookup and validity
                // checks read the new state id.
                AddChildMachine(entity, ref machine, toData, ref controller);
            }

            /// <summary>
            /// Appends a child machine for the current state, in its enter pseudo-state, preferring
            /// an override registered for controller.overrideId and that state over the state's
            /// default child. Because Transition has just closed all deeper machines, the child
            /// lands at the next index.
            /// </summary>
            private void AddChildMachine(ECSEntity entity, ref AIControlledMachine machine, StateData data, ref AIControllerComp controller)
            {
                if (!machine.stateId.isExitState && machine.stateId.isValid)
                {
                    //Check to see if we have any overrides for this particular setup
                    if (!aiStateDatabase.TryGetOverrides(controller.overrideId, machine.stateId, out var childMachine))
                    {
                        // No override found, so the state's own child machine description is used.
                        childMachine = data.childMachine;
                    }

                    // A state with no child machine leaves the list and childCompletable
                    // unchanged.
                    if (childMachine.IsValidMachine())
                    {
                        var childControlledMachine = new AIControlledMachine();
                        childControlledMachine.stateId = AIStateId.enter;
                        childControlledMachine.machine.utilityId = childMachine.utilityId;
                        childControlledMachine.machine.fsmId = childMachine.fsmId;

                        // Logs an error when the list is already at MaxSize before adding.
                        if (controller.machines.Count == controller.machines.MaxSize)
                        {
                            Debug.LogError($"The number of nested machines has exceeded its maximum! Entity: {entity.index}");
                        }

                        controller.machines.Add(childControlledMachine);

                        //We have a child machine, check to see if it is completable
                        if (childMachine.IsFSM())
                        {
                            if (aiStateDatabase.TryGetFSMData(childMachine.fsmId, out var fsmData))
                            {
                                // If the child's data cannot be found, childCompletable stays
                                // false from the reset in Transition.
                                machine.childCompletable = fsmData.isCompletable;
                            }
                        }
                        else if (childMachine.IsUtilityMachine())
                        {
                            if (aiStateDatabase.TryGetUtilityData(childMachine.utilityId, out var utilityData))
                            {
                                machine.childCompletable = utilityData.isCompletable;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Removes every machine from startingIndex to the end, deepest first. For each real
            /// state it queues removal and exit events for that state's components, so children's
            /// components go before their parents'.
            /// </summary>
            private void CloseFollowingMachines(ECSEntity entity, ref AIControllerComp controller, int startingIndex, int index)
            {
                //Close any following machines
                //backwards to prevent higher up remove states from overlapping affecting child machines, children should be removed before parent comps
                for (int i = controller.machines.Count - 1; i >= startingIndex; i--)
                {
                    // Enter and exit pseudo-states own no components, so only real states queue
                    // removals.
                    var closeForMachine = controller.machines[i];

                    //Remove comps
                    if (!closeForMachine.stateId.isExitState && !closeForMachine.stateId.isEnterState)
                    {
                        //Remove the components
                        aiStateDatabase.TryGetStateData(closeForMachine.stateId, out var prevStateData);
                        // The lookup result is ignored; a failed lookup leaves prevStateData at
                        // its default.
                        var comps = prevStateData.comps.comps;
                        for (int j = 0, j_length = comps.Count; j < j_length; j++)
                        {
                            var comp = comps[j];
                            entityBuffer.EnqueueRemoveComponent(entity, comp.id, index);
                            enterExitBuffer.EnqueueStateExited(entity, new AIStateCompId(comp.id), index);
                        }
                    }

                    //Remove child machine
                    controller.machines.UnstableRemoveAt(i);
                }
            }

            /// <summary>
            /// Only logs a warning; the transition into the invalid state has already been applied.
            /// </summary>
            private void CheckLogInvalidTransition(AIStateId stateId)
            {
                if (!stateId.isValid)
                {
                    Debug.LogWarning("Attempted to transition into an invalid state!");
                }
            }
        }
    }

    /// <summary>
    /// Supplies the AI clock: a fixed delta time set at construction and a frame counter advanced
    /// on every update.
    /// </summary>
    internal class AITimeSystem : ComponentSystem
    {
        public readonly float deltaTime;

        public AITimeSystem(float deltaTime)
        {
            this.deltaTime = deltaTime;
            // Starts at -1 so the first update yields frame 0.
            frame = -1;
        }

        public int frame { get; private set; }

        protected override void OnUpdate()
        {
            // One frame per system update, regardless of the delta time.
            frame++;
        }

        protected override void OnSerialize<T>(T writer)
        {
            // Only the frame is persisted; deltaTime comes from the constructor after a load.
            writer.WriteValue(frame);
        }

        protected override void OnDeserialize<T>(T reader)
        {
            frame = reader.ReadValue<int>();
        }
    }
}
